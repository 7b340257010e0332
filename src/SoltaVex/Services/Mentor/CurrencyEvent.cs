/*
 * Collects currency flows into one "currency" analytics event. AddCurrencyIn and AddCurrencyOut
 * each build a flow table through CreateFlow and append it to their own list. AddEventData puts
 * both lists into the event data after the base fields. Flows can be added any number of times
 * before the data is read, and an event with no flows sends two empty lists.
 */
using System.Collections;
using System.Collections.Generic;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Currency gained and spent, one entry per flow added; each list is sent as JSON.
    /// </summary>
    public class CurrencyEvent : MentorEvent
    {
        private const int varcharSize = 64;

        protected List<Hashtable> _currencyIn = new List<Hashtable>();
        protected List<Hashtable> _currencyOut = new List<Hashtable>();

        public CurrencyEvent()
            : base("currency")
        {
        }

        public void AddCurrencyIn(string currencyName, int amount, string source, string subSource, string itemType, string itemSubType, string itemName, int itemAmount)
        {
            _currencyIn.Add(CreateFlow(currencyName, amount, source, subSource, itemType, itemSubType, itemName, itemAmount));
        }

        public void AddCurrencyOut(string currencyName, int amount, string source, string subSource, string itemType, string itemSubType, string itemName, int itemAmount)
        {
            _currencyOut.Add(CreateFlow(currencyName, amount, source, subSource, itemType, itemSubType, itemName, itemAmount));
        }

        /// <summary>
        /// Every text value is fitted to 64 characters, with null becoming empty, and the two
        /// amounts go in unchanged, so each flow always carries all eight keys.
        /// </summary>
        private Hashtable CreateFlow(string currencyName, int amount, string source, string subSource, string itemType, string itemSubType, string itemName, int itemAmount)
        {
            return new Hashtable
            {
                { "currency", FormatString(currencyName, varcharSize) },
                { "amount", amount },
                { "source", FormatString(source, varcharSize) },
                { "sub_source", FormatString(subSource, varcharSize) },
                { "item_type", FormatString(itemType, varcharSize) },
                { "item_sub_type", FormatString(itemSubType, varcharSize) },
                { "item_name", FormatString(itemName, varcharSize) },
                { "item_amount", itemAmount },
            };
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            // The lists themselves are stored rather than copied, so flows added after this call
            // also show in the data already returned.
            data["currency_in"] = _currencyIn;
            data["currency_out"] = _currencyOut;
        }
    }
}
