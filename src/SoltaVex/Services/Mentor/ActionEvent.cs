using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Something the player did, with an optional detail (e.g. "ascend" with the crate and grow-op).
    /// </summary>
    public class ActionEvent : MentorEvent
    {
        private const int varcharSize = 64;
        private const int detailFieldSize = 256;

        protected string _action;
        protected string _detail;

        public ActionEvent(string action, string detail)
            : base("action")
        {
            _action = FormatString(action, varcharSize);
            _detail = FormatString(detail, detailFieldSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["action"] = _action;
            data["detail"] = _detail;
        }
    }
}
