/*
 * Defines Mentor analytics events for the game, plus a helper that turns currency changes into
 * them. Each event class stores its values in the constructor, passing some strings through the
 * base FormatString with a size and replacing null with empty for others. AddEventData then calls
 * the base and writes those values under fixed keys. CurrencyEventManager maps game currency types
 * to analytics names and sends a currency event, plus an award event for gains, through the Mentor
 * singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SoltaVex.Services.Mentor;

namespace SoltaVex.Services.Mentor {
	public class CurrencyEventManager : ElriNix.Singleton<CurrencyEventManager> {
		public const string cardsCurrencyName = "cards";

		/// <summary>
		/// Only soft, premium and ascension currencies have analytics names; any other type yields
		/// null, which SendCurrencyEvent drops if it is passed as currencyName.
		/// </summary>
		public static string GetCurrencyName(QuestForBuds.CurrencyType currencyType) {
			switch(currencyType) {
			case QuestForBuds.CurrencyType.Soft:
				return "guano";
			case QuestForBuds.CurrencyType.Premium:
				return "gems";
			case QuestForBuds.CurrencyType.Ascension:
				return "puffpuff";
			default:
				return null;
			}
		}

		/// <summary>
		/// The sign of amount picks the direction: positive amounts are logged as currency in, zero
		/// or negative as currency out with the sign flipped. The int cast truncates toward zero,
		/// so -25.7 is reported as 25 out and 0.4 as 0 in. Gains also send an award event of type
		/// currency with the same name, amount and sources.
		/// </summary>
		public void SendCurrencyEvent(MentorInfo currencyInfo) {
			// A null info or an empty currency name sends nothing.
			if(currencyInfo == null) {
				return;
			}
			if(string.IsNullOrEmpty(currencyInfo.currencyName)) {
				return;
			}
			CurrencyEvent currencyEvent = new CurrencyEvent();
			if(currencyInfo.amount > 0) {
				currencyEvent.AddCurrencyIn(currencyInfo.currencyName,
				                            (int)currencyInfo.amount,
				                            currencyInfo.source,
				                            currencyInfo.subSource,
				                            currencyInfo.itemType,
				                            null,
				                            currencyInfo.itemName,
				                            currencyInfo.itemAmount);
			}
			else {
				currencyEvent.AddCurrencyOut(currencyInfo.currencyName,
				                             (int)(-currencyInfo.amount),
				                             currencyInfo.source,
				                             currencyInfo.subSource,
				                             currencyInfo.itemType,
				                             null,
				                             currencyInfo.itemName,
				                             currencyInfo.itemAmount);
			}
			Mentor.Instance.SendEvent(currencyEvent);
			
			if(currencyInfo.amount > 0) {
				AwardEvent awardEvent = new AwardEvent(currencyInfo.currencyName, "currency", currencyInfo.itemName, string.Empty, (int)currencyInfo.amount, 0, currencyInfo.source, currencyInfo.subSource);
				Mentor.Instance.SendEvent(awardEvent);
			}
		}
	}

    public class PlantPurchasedEvent : MentorEvent {
		private const int varcharSize = 64;

		protected string _plantName;
		protected string _plantType;
		protected int _plantLevel;

		public PlantPurchasedEvent(string plantName, string plantType, int plantLevel) : 
			base("plantPurchase") {
			// Name and type pass through the base FormatString with size 64, while the level is
			// stored as given.
			_plantName = FormatString(plantName, varcharSize);
			_plantType = FormatString(plantType, varcharSize);
			_plantLevel = plantLevel;
		}

        public override void AddEventData(Hashtable data) {
            base.AddEventData(data);
            data["plant_name"] = _plantName;
            data["plant_type"] = _plantType;
            data["plant_level"] = _plantLevel;
        }
    }

	public class PurchaseAttemptEvent : MentorEvent {
		protected string _itemType;
		protected string _itemSubType;
		protected string _itemName;
		
		public PurchaseAttemptEvent(string itemType, string itemSubType, string itemName) :
			base("purchaseAttempt") {
			// Null arguments become empty strings, so every key is written with a string value.
			_itemType = itemType == null ? string.Empty : itemType;
			_itemSubType = itemSubType == null ? string.Empty : itemSubType;
			_itemName = itemName == null ? string.Empty : itemName;
		}
		
		public override void AddEventData(Hashtable data) {
			base.AddEventData(data);
			data["itemType"] = _itemType;
			data["itemSubtype"] = _itemSubType;
			data["itemName"] = _itemName;
		}
	}

	public class PurchaseFailedEvent : MentorEvent {
		protected string _transactionId;
		protected float _amount;
		
		public PurchaseFailedEvent(string transactionId, float amount) : 
			base("purchaseFailed") {
			// Only the transaction ID is null-guarded; the amount is stored and written as a
			// float.
			_transactionId = transactionId == null ? string.Empty : transactionId;
			_amount = amount;
		}
		
		public override void AddEventData(Hashtable data) {
			base.AddEventData(data);
			data["transactionId"] = _transactionId;
			data["amount"] = _amount;
		}
	}

	public class ShopTransactionEvent : MentorEvent {
		protected string _itemType;
		protected string _itemName;
		protected float _transactionCost;
		protected string _currencySpent;
		protected float _itemCountPerPurchase;
		
		public ShopTransactionEvent(string itemType, string itemName, float itemCountPerPurchase, float cost, string currencySpent) : 
			base("shopTransaction") {
			_itemType = itemType == null ? string.Empty : itemType;
			_itemName = itemName == null ? string.Empty : itemName;
			_transactionCost = cost;
			_currencySpent = currencySpent == null ? string.Empty : currencySpent;
			_itemCountPerPurchase = itemCountPerPurchase;
		}
		
		public override void AddEventData(Hashtable data) {
			base.AddEventData(data);
			data["itemType"] = _itemType;
			data["itemName"] = _itemName;
			data["itemCount"] = _itemCountPerPurchase;
			data["currency"] = _currencySpent;
			// Cost is written as a string, while item count stays a float.
			data["cost"] = _transactionCost.ToString();
		}
	}

    public class UseContraptionEvent : MentorEvent {
		private const int _varcharSize = 64;
		private const int _listFieldSize = 256;
		private const char _separator = ',';
		private const char _itemDelimiter = '|';

		protected string _name;
		protected string _inputs;
		protected string _outputs;

		/// <summary>
		/// Keys containing either separator have it replaced with a space before joining, so names
		/// cannot break the comma and pipe layout.
		/// </summary>
		private readonly char[] _forbiddenCharacters = new char[] { ',', '|' };

		public UseContraptionEvent(string name, List<KeyValuePair<string, int>> inputList, List<KeyValuePair<string, int>> outputList) :
			base("useContraption") {
			_name = FormatString(name, _varcharSize);
			// Lists are flattened first, then the whole text goes through FormatString with size
			// 256, while the name uses 64.
			_inputs = FormatString(FormatStringFromList(inputList), _listFieldSize);
			_outputs = FormatString(FormatStringFromList(outputList), _listFieldSize);
		}

		public override void AddEventData(Hashtable data) {
			base.AddEventData(data);
			data["name"] = _name;
			data["inputs"] = _inputs;
			data["outputs"] = _outputs;
		}

		/// <summary>
		/// Example: [(wood, 2), (a|b, 1)] gives "wood,2|a b,1|"; the trailing pipe is kept, and an
		/// empty list gives an empty string. Counts are written as they are, so a negative count
		/// keeps its minus sign.
		/// </summary>
		protected string FormatStringFromList(List<KeyValuePair<string, int>> list) {
			string compString = string.Empty;

			foreach(KeyValuePair<string, int> pairs in list) {
				string key = pairs.Key;
				int pos = key.IndexOfAny(_forbiddenCharacters);
				if(pos != -1) {
					key = key.Replace(_separator, ' ');
					key = key.Replace(_itemDelimiter, ' ');
				}

				compString = compString + key + _separator + pairs.Value.ToString() + _itemDelimiter;
			}

			return compString;
		}
    }

    public class VideoAdEvent : MentorEvent {
		private const int varcharSize = 64;

		protected string _source;
		protected string _reward;
		protected string _channel;

		public VideoAdEvent(string source, string reward, string channel) : 
			base("videoAd") {
			// Source, reward and channel each go through FormatString with size 64.
			_source = FormatString(source, varcharSize);
			_reward = FormatString(reward, varcharSize);
			_channel = FormatString(channel, varcharSize);
		}
		
		public override void AddEventData(Hashtable data) {
			base.AddEventData(data);
			data["source"] = _source;
			data["reward"] = _reward;
			data["channel"] = _channel;
		}
    }
}
