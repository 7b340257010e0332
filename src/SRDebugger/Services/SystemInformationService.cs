/*
 * Groups system information by category; each entry has a title, value and private flag, and
 * CreateReport returns a two-level string-keyed dictionary, includePrivate defaulting to false.
 */
using System.Collections;
using System.Collections.Generic;
using SRDebugger.Internal;
using SRF.Service;

namespace SRDebugger.Services
{
    public interface ISystemInformationService
    {
        IEnumerable<string> GetCategories();
        IList<ISystemInfo> GetInfo(string category);
        Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
    }

    public interface ISystemInfo
    {
        string Title { get; }

        object Value { get; }

        bool IsPrivate { get; }
    }
}
