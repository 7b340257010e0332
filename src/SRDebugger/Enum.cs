
/*
 * Enums for the debugger's default tabs and console docking edge, plus a success callback.
 */
namespace SRDebugger
{
    public enum DefaultTabs
    {
        SystemInformation,
        Options,
        Console,
        Profiler,
        BugReporter
    }

    public enum ConsoleAlignment
    {
        Top,
        Bottom
    }

    public delegate void ActionCompleteCallback(bool success);
}
