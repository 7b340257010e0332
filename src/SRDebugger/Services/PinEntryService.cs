/*
 * Shows a PIN keypad and reports through a callback whether a valid PIN was entered. Passing two
 * bools after the callback selects the obsolete overload and a compiler warning.
 */
using System.Collections.Generic;
using SRDebugger.Internal;
using SRF.Service;

namespace SRDebugger.Services
{
    public delegate void PinEntryCompleteCallback(bool validPinEntered);

    public interface IPinEntryService
    {
        bool IsShowingKeypad { get; }

        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback,
            bool allowCancel = true);

        [System.Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput,
            bool allowCancel);
    }
}
