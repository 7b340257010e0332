/*
 * Records a real-money purchase as a "purchase" analytics event. The constructor cuts every text
 * field to 64 characters, with null becoming empty, and keeps the price and item counts as given.
 * AddEventData writes them under snake_case keys after the base event name and user stats.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// A real-money purchase, with its price and what it bought.
    /// </summary>
    public class PurchaseEvent : MentorEvent
    {
        private const int varcharSize = 64;

        protected string _currencyCode;
        protected float _price;
        protected string _transactionId;
        protected string _itemType;
        protected string _subSource;
        protected string _itemName;
        protected int _itemAmount;
        protected int _itemTypes;
        protected string _source;

        public PurchaseEvent(string currencyCode, float price, string transactionId, string itemType, string subSource, string itemName, int itemAmount, int itemTypes, string source)
            : base("purchase")
        {
            _currencyCode = FormatString(currencyCode, varcharSize);
            // The price is kept as a float exactly as passed, with no rounding; only the text
            // fields are cut.
            _price = price;
            _transactionId = FormatString(transactionId, varcharSize);
            _itemType = FormatString(itemType, varcharSize);
            _subSource = FormatString(subSource, varcharSize);
            _itemName = FormatString(itemName, varcharSize);
            _itemAmount = itemAmount;
            _itemTypes = itemTypes;
            _source = FormatString(source, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["currency_code"] = _currencyCode;
            // Price, item_amount and item_types go out as numbers; every other field here is sent
            // as a string.
            data["price"] = _price;
            data["transaction_id"] = _transactionId;
            data["item_type"] = _itemType;
            data["sub_source"] = _subSource;
            data["item_name"] = _itemName;
            data["item_amount"] = _itemAmount;
            data["item_types"] = _itemTypes;
            data["source"] = _source;
        }
    }
}
