using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Base of the analytics events: each event names itself and adds its fields to the data sent.
    /// </summary>
    public abstract class MentorEvent
    {
        #region Properties
        public string eventName { get; private set; }
        #endregion

        #region Methods
        protected MentorEvent(string eventName)
        {
            this.eventName = eventName;
        }

        /// <summary>
        /// Fits a value to its column size: null becomes empty and a longer value is cut.
        /// </summary>
        protected string FormatString(string value, int maxLength)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }

        public virtual void AddEventData(Hashtable data)
        {
            data["event"] = eventName;
            IMentorUserData userData = Mentor.Instance.userData;
            if (userData != null)
            {
                data["user"] = userData.GetUserStats();
            }
        }

        public Hashtable GetEventData()
        {
            Hashtable data = new Hashtable();
            AddEventData(data);
            return data;
        }
        #endregion
    }
}
