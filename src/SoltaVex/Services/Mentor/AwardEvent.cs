/*
 * Records an award as an analytics event named "award". The constructor fits each text field to
 * its column size and keeps the amount and value as given. AddEventData then writes them under
 * snake_case keys, after the base class has added the event name and user stats.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Something the player was given: a crate, currency, a quest or harvest reward.
    /// </summary>
    public class AwardEvent : MentorEvent
    {
        /// <summary>
        /// Names, types, item names and sources are cut to 64 characters; the description may keep
        /// up to 256.
        /// </summary>
        private const int varcharSize = 64;
        private const int descriptionFieldSize = 256;

        protected string _awardName;
        protected string _awardType;
        protected string _itemName;
        protected string _description;
        protected int _amount;
        protected int _value;
        protected string _source;
        protected string _subSource;

        public AwardEvent(string awardName, string awardType, string itemName, string description, int amount, int value, string source, string subSource)
            : base("award")
        {
            // FormatString turns null into an empty string, so every text key is always present; a
            // 70-character award name keeps only its first 64.
            _awardName = FormatString(awardName, varcharSize);
            _awardType = FormatString(awardType, varcharSize);
            _itemName = FormatString(itemName, varcharSize);
            _description = FormatString(description, descriptionFieldSize);
            _amount = amount;
            _value = value;
            _source = FormatString(source, varcharSize);
            _subSource = FormatString(subSource, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["award_name"] = _awardName;
            data["award_type"] = _awardType;
            data["item_name"] = _itemName;
            data["description"] = _description;
            data["amount"] = _amount;
            data["value"] = _value;
            data["source"] = _source;
            data["sub_source"] = _subSource;
        }
    }
}
