// Stand-in for the SRDebugger plug-in's runtime (SRDebug, its debug service and the types the vendored
// src/SRDebugger and src/SRF files name). The debug panel is not rendered: the service keeps whether it is
// shown and accepts the calls; the game's options stay in SROptions.
using SRDebugger.Services;

public static class SRDebug
{
    static IDebugService _instance;

    /// <summary>The debug service, created on first use as the plug-in does.</summary>
    public static IDebugService Instance
    {
        get { return _instance ?? (_instance = new SRDebugger.Internal.DebugService()); }
    }

    public static bool IsInitialized { get { return _instance != null; } }

    public static void Init()
    {
        if (_instance == null) _instance = new SRDebugger.Internal.DebugService();
    }
}

namespace SRDebugger
{
    public enum PinAlignment { TopLeft, TopRight, BottomLeft, BottomRight, CenterLeft, CenterRight, TopCenter, BottomCenter }
}

namespace SRDebugger.Services
{
    public interface IDebugService
    {
        bool IsDebugPanelVisible { get; }
        void ShowDebugPanel();
        void HideDebugPanel();
    }

    /// <summary>A line of the panel's console.</summary>
    public class ConsoleEntry { }
}

namespace SRDebugger.Internal
{
    /// <summary>An option (a method or property of SROptions) as the panel lists it.</summary>
    public class OptionDefinition { }

    public class BugReport { }

    class DebugService : IDebugService
    {
        public bool IsDebugPanelVisible { get; private set; }
        public void ShowDebugPanel() { IsDebugPanelVisible = true; }
        public void HideDebugPanel() { IsDebugPanelVisible = false; }
    }
}

// Namespaces the vendored files import and use nothing from.
namespace SRDebugger.Services.Internal { class Placeholder { } }
namespace SRF.Components { class Placeholder { } }

namespace CircularBuffer
{
    /// <summary>The profiler's frame buffer type; no profiler runs here.</summary>
    public class CircularBuffer<T> { }
}
