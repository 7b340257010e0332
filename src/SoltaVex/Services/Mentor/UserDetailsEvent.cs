/*
 * Describes the player for Mentor. Gender and birth year come with the constructor, while location
 * and IP come only through SetPlayerDetails. AddEventData writes all six after the base event's
 * fields, and each string passes through the base FormatString with a limit of 64.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// What is known about the player: profile fields and, once looked up, where they play from.
    /// </summary>
    public class UserDetailsEvent : MentorEvent
    {
        private const int varcharSize = 64;

        protected string _gender;
        protected string _birthYear;
        /// <summary>
        /// These stay empty until SetPlayerDetails runs, so an event sent without that call carries
        /// empty location and IP values, not null.
        /// </summary>
        protected string _country = string.Empty;
        protected string _region = string.Empty;
        protected string _city = string.Empty;
        protected string _ip = string.Empty;

        public UserDetailsEvent(string gender, string birthYear)
            : base("userDetails")
        {
            _gender = FormatString(gender, varcharSize);
            _birthYear = FormatString(birthYear, varcharSize);
        }

        /// <summary>
        /// Replaces all four values together; it must run before AddEventData for them to be sent.
        /// </summary>
        public void SetPlayerDetails(string country, string region, string city, string ip)
        {
            _country = FormatString(country, varcharSize);
            _region = FormatString(region, varcharSize);
            _city = FormatString(city, varcharSize);
            _ip = FormatString(ip, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["gender"] = _gender;
            data["birth_year"] = _birthYear;
            data["country"] = _country;
            data["region"] = _region;
            data["city"] = _city;
            data["ip"] = _ip;
        }
    }
}
