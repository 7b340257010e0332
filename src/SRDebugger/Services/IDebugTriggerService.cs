using UnityEngine;
using SRF.Service;

namespace SRDebugger.Services
{
    /// <summary>
    /// Service for displaying a small icon that opens/closes the debug panel when clicked/tapped.
    /// </summary>
    public interface IDebugTriggerService
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SRDebugger.Services.IDebugTriggerService"/> is enabled.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the position of the trigger on the screen.
        /// </summary>
        PinAlignment Position { get; set; }
    }
}
