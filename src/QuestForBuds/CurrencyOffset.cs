/*
 * Plain holder pairing a currency type with a float amount and a group id; NO_GROUP_ID, the
 * default, marks an ungrouped offset.
 */
using UnityEngine;

namespace QuestForBuds {
	public class CurrencyOffset {
		public const int NO_GROUP_ID = -1;
		public const int MIN_GROUP_ID = 0;
		public const int MAX_GROUP_ID = 65536;
		
		public CurrencyType currencyType;
		public float amount;
		public int groupId;

		public CurrencyOffset(CurrencyType currencyType, float amount, int groupId = NO_GROUP_ID) {
			this.currencyType = currencyType;
			this.amount = amount;
			this.groupId = groupId;
		}
	}
}
