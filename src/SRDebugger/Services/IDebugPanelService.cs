/*
 * Controls debug panel loading, visibility and tabs; ActiveTab is nullable, so it can report no
 * open tab.
 */
using System;
using SRF.Service;

namespace SRDebugger.Services
{
    public interface IDebugPanelService
    {
        bool IsLoaded { get; }
        bool IsVisible { get; set; }
        DefaultTabs? ActiveTab { get; }
        event Action<IDebugPanelService, bool> VisibilityChanged;
        void Unload();
        void OpenTab(DefaultTabs tab);
    }
}
