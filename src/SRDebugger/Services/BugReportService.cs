/*
 * Declares a bug-report sender whose caller passes a completion callback with success flag and
 * error message, and an optional progress callback.
 */
using SRDebugger.Internal;
using SRF.Service;

namespace SRDebugger.Services
{
    public delegate void BugReportProgressCallback(float progress);

    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);

    public interface IBugReportService
    {
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler,
            BugReportProgressCallback progressCallback = null);
    }
}
