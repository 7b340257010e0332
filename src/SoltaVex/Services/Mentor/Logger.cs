using System.Collections;
using System.Collections.Generic;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Base of the analytics loggers, which take the events Mentor hands them and deliver them.
    /// </summary>
    public abstract class Logger
    {
        #region Fields
        /// <summary>
        /// While set, a logger keeps its events instead of sending them.
        /// </summary>
        public bool deferSendingEvents;
        #endregion

        #region Methods
        public abstract void LogEvent(MentorEvent mentorEvent);

        public abstract void LogBatchEvents(List<MentorEvent> mentorEvents);

        /// <summary>
        /// Called for each event's data just before it goes into a request.
        /// </summary>
        protected virtual void BeforeSendEventData(Hashtable eventData)
        {
        }

        protected void LogInternal(string log)
        {
            if (Mentor.Instance.config.showInternalLogs)
            {
                SoltaVex.Services.Debugging.Debug.Log("[" + GetType().Name + "Internal] " + log);
            }
        }
        #endregion
    }
}
