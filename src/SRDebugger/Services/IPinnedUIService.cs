using SRDebugger.Internal;
using SRDebugger.Services.Internal;
using SRF;
using SRF.Service;
using UnityEngine;

namespace SRDebugger.Services
{
    /// <summary>
    /// Pin gives order -1 when it is left out; Pin, Unpin and HasPinned all take an
    /// OptionDefinition.
    /// </summary>
    public interface IPinnedUIService
    {
        /// <summary>
        /// Gets or sets a value indicating whether the profiler is pinned.
        /// </summary>
        bool IsProfilerPinned { get; set; }

        /// <summary>
        /// Pin an [Option].
        /// </summary>
        void Pin(OptionDefinition option, int order = -1);

        /// <summary>
        /// Unpin an [Option].
        /// </summary>
        void Unpin(OptionDefinition option);

        /// <summary>
        /// Check if an [Option] is pinned.
        /// </summary>
        bool HasPinned(OptionDefinition option);
    }
}
