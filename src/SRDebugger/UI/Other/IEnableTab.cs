/*
 * A tab reports through one read-only flag whether it is enabled.
 */
using System.Linq.Expressions;
using SRDebugger.Internal;

namespace SRDebugger.UI.Other
{
    public interface IEnableTab
    {
        bool IsEnabled { get; }
    }
}
