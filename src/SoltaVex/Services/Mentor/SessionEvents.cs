using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// The app came to the foreground; sending it starts Mentor's session.
    /// </summary>
    public class SessionBeginEvent : MentorEvent
    {
        public SessionBeginEvent()
            : base("sessionBegin")
        {
        }
    }

    /// <summary>
    /// The app went to the background or quit; sending it ends Mentor's session.
    /// </summary>
    public class SessionEndEvent : MentorEvent
    {
        private const int varcharSize = 64;

        protected string _reason;
        protected string _source;
        protected string _subSource;

        public SessionEndEvent(string reason, string source, string subSource)
            : base("sessionEnd")
        {
            _reason = FormatString(reason, varcharSize);
            _source = FormatString(source, varcharSize);
            _subSource = FormatString(subSource, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["reason"] = _reason;
            data["source"] = _source;
            data["sub_source"] = _subSource;
        }
    }
}
