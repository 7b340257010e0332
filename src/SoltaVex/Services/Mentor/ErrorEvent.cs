/*
 * Records an error as an "error" analytics event. The constructor fits the text fields to their
 * column sizes, and AddEventData writes them under snake_case keys after the base event name and
 * user stats.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// An error or crash: where it happened, what kind and why.
    /// </summary>
    public class ErrorEvent : MentorEvent
    {
        private const int varcharSize = 64;
        private const int reasonFieldSize = 256;
        /// <summary>
        /// Stack traces keep up to 1024 characters and reasons up to 256; the other four fields are
        /// cut to 64.
        /// </summary>
        private const int stackTraceFieldSize = 1024;

        protected string _stackTrace;
        protected string _errorType;
        protected string _reason;
        protected string _errorCode;
        protected string _source;
        protected string _itemName;

        public ErrorEvent(string stackTrace, string errorType, string reason, string errorCode, string source, string itemName)
            : base("error")
        {
            // A null stack trace becomes an empty string, so the stack_trace key is still sent.
            _stackTrace = FormatString(stackTrace, stackTraceFieldSize);
            _errorType = FormatString(errorType, varcharSize);
            _reason = FormatString(reason, reasonFieldSize);
            _errorCode = FormatString(errorCode, varcharSize);
            _source = FormatString(source, varcharSize);
            _itemName = FormatString(itemName, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["stack_trace"] = _stackTrace;
            data["error_type"] = _errorType;
            data["reason"] = _reason;
            data["error_code"] = _errorCode;
            data["source"] = _source;
            data["item_name"] = _itemName;
        }
    }
}
