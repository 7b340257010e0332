/*
 * Exposes console entry counts by severity, two entry lists, a Clear method and an Updated event
 * whose handler receives the console itself.
 */
using System.Collections.Generic;
using SRF.Service;

namespace SRDebugger.Services
{
    public interface IConsoleService
    {
        int ErrorCount { get; }
        int WarningCount { get; }
        int InfoCount { get; }

        IList<ConsoleEntry> Entries { get; }
        IList<ConsoleEntry> AllEntries { get; }

        void Clear();

        event ConsoleUpdatedEventHandler Updated;
    }

    public delegate void ConsoleUpdatedEventHandler(IConsoleService console);
}
