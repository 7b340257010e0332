/*
 * Describes a finished quest or tutorial step for Mentor. The constructor passes both names
 * through the base FormatString with a limit of 64 and keeps index, total and success as given.
 * AddEventData then writes these five values under snake_case keys, after the base event's own
 * fields.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// A quest or tutorial step finished: which one, how far the player is and whether it succeeded.
    /// </summary>
    public class QuestEndEvent : MentorEvent
    {
        private const int varcharSize = 64;

        protected string _questName;
        protected string _questType;
        protected int _questIndex;
        protected int _questTotal;
        protected bool _isSuccess;

        public QuestEndEvent(string questName, string questType, int questIndex, int questTotal, bool isSuccess)
            : base("questEnd")
        {
            _questName = FormatString(questName, varcharSize);
            _questType = FormatString(questType, varcharSize);
            _questIndex = questIndex;
            _questTotal = questTotal;
            _isSuccess = isSuccess;
        }

        public override void AddEventData(Hashtable data)
        {
            // The base fields go in first, so a key set below would replace a base key of the same
            // name.
            base.AddEventData(data);
            data["quest_name"] = _questName;
            data["quest_type"] = _questType;
            data["quest_index"] = _questIndex;
            data["quest_total"] = _questTotal;
            data["is_success"] = _isSuccess;
        }
    }
}
