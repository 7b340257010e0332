/*
 * Keeps the player's per-card records in a GSObject keyed by card name and turns record changes
 * into inventory-level events. Records created by GetData or restored in AfterLoad route their
 * level and count change events to handlers that check the name and record and then raise
 * onCardUpgraded or onCardCountChanged. Count changes also recompute how many unlocked cards of
 * that card's type own enough copies to upgrade. That per-type number is cached in a dictionary,
 * computed on first request, and announced through onUpgradableCardsCountChanged when it is first
 * stored or changes.
 */
using System;
using System.Collections.Generic;
using ElriNix;
using SoltaVex.GenericStore;
using QuestForBuds;
using UnityEngine;

namespace QuestForBuds
{
	public class CardInventory : GSObject
	{
		public event Action<string, UserCardRecord> onNewCardFound;
		public event Action<string, UserCardRecord> onCardUpgraded;
		public event Action<string, UserCardRecord> onCardCountChanged;
		public event Action<CardType, int> onUpgradableCardsCountChanged;
		private System.Collections.Generic.Dictionary<CardType, int> _upgrableCountPerCardType = new System.Collections.Generic.Dictionary<CardType, int>();

		public UserCardRecord GetData(string cardName)
		{
			// Checked before the fetch so handlers are attached only to a record that was absent;
			// records loaded from storage receive theirs in AfterLoad instead.
			bool recordExisted = HasProperty(cardName);
			UserCardRecord record = GetProperty(() => new UserCardRecord(), cardName);

			if(!recordExisted)
			{
				record.cardName = cardName;

				// The int argument of both change events is ignored; the handlers read the name
				// and values from the record itself.
				record.onLevelChanged += (UserCardRecord userCard, int count) =>
				{
					OnCardLevelChangedHandler(userCard.cardName, userCard);
				};

				record.onCountChanged += (UserCardRecord userCard, int count) =>
				{
					OnCardCountChangedHandler(userCard.cardName, userCard);
				};
			}

			return record;
		}

		public int GetCardCount(string cardName)
		{
			// -1 marks an invalid name or a missing record, which keeps it apart from an owned
			// count of zero.
			if (string.IsNullOrEmpty (cardName))
				return -1;
			UserCardRecord data = GetData (cardName);
			if ( data == null )
				return -1;
			return data.count;
		}
		public void AddCardCount(string cardName, int amount, SoltaVex.Services.Mentor.MentorInfo mentorInfo = null)
		{
			UserCardRecord record = GetData(cardName);

			record.count += amount; // Implied ==> record.count = record.count + amount

			// A currency event is sent only when mentor info is supplied; the count is changed
			// either way.
			if(mentorInfo != null){
				SoltaVex.Services.Mentor.CurrencyEventManager.instance.SendCurrencyEvent(mentorInfo);
			}
		}

		void OnCardLevelChangedHandler(string cardName, UserCardRecord cardRecord)
		{
			if (String.IsNullOrEmpty(cardName))
			{
				Debug.LogError("Prevent notifying onCardUpgraded subscribers because cardName is null or empty.");
				return;
			}

			if (cardRecord == null)
			{
				Debug.LogError("Prevent notifying onCardUpgraded subscribers because cardRecord is null.");
				return;
			}
			if( onCardUpgraded != null)
				this.onCardUpgraded(cardName, cardRecord);
		}
		void OnCardCountChangedHandler(string cardName, UserCardRecord cardRecord)
		{
			if (String.IsNullOrEmpty(cardName))
			{
				Debug.LogError("Prevent notifying onCardUpgraded subscribers because cardName is null or empty.");
				return;
			}
			
			if (cardRecord == null)
			{
				Debug.LogError("Prevent notifying onCardUpgraded subscribers because cardRecord is null.");
				return;
			}
            if( onCardCountChanged != null)
			    onCardCountChanged(cardName, cardRecord);
			RefreshUpgradableCardsCount (cardName, cardRecord);
		}

		public int GetUpgrableCountPerCardType( CardType cardType ) {
			// The refresh always stores an entry for the type, so the lookup below finds it; the
			// first call for a type also raises onUpgradableCardsCountChanged, even for a zero
			// count.
			if ( ! _upgrableCountPerCardType.ContainsKey (cardType))
				RefreshUpgradableCardsCount (cardType);
			return _upgrableCountPerCardType [cardType];
		}

		void RefreshUpgradableCardsCount(string cardName, UserCardRecord cardRecord) {
			CardData data = CdDatabaseDataProvider.Instance.GetCard(cardName);
			if (data != null) {
				CardType cardType = EnumHelper.GetCardTypeFromCardData(data);
				RefreshUpgradableCardsCount (cardType);
			} else {
				Debug.LogError ("Can not find [" + cardName + "] card in database.");
			}
		}
		void RefreshUpgradableCardsCount (CardType cardType) {
			int newCount = 0;

			// Scans every stored record, not only the one that changed. A card counts when it is
			// of the requested type, unlocked, and owns at least the NbCards required for its
			// rarity at its current level: needing 10 copies, 12 owned counts and 9 does not. A
			// missing cost entry excludes the card.
			foreach( KeyValuePair< string, object > userCardRecord in data ) {
				CardData cardData = CdDatabaseDataProvider.Instance.GetCard (userCardRecord.Key );
				if (cardData == null || EnumHelper.GetCardTypeFromCardData(cardData) != cardType )
					continue;
				UserCardRecord record = userCardRecord.Value as UserCardRecord;
				CdCardUpgradeStatData levelCost = CdDatabaseDataProvider.instance.GetCardsProgression(cardType).GetStats(cardData.Rarety, record.level );
				if ( levelCost != null && record.isUnlocked && record.count >= levelCost.NbCards) {
					newCount ++;
				}
			}

			bool changed = false;
			if (!_upgrableCountPerCardType.ContainsKey ( cardType )) {
				_upgrableCountPerCardType.Add ( cardType, newCount );
				changed = true;
			} else if ( newCount != _upgrableCountPerCardType [cardType] ) {
				_upgrableCountPerCardType [cardType] = newCount;
				changed = true;
			}
			// Notify only if there's a change in count.
			if (changed && onUpgradableCardsCountChanged != null) {
				onUpgradableCardsCountChanged (cardType, newCount);
			}
		}

		/// <summary>
		/// Neither the level nor the unlock change refreshes the upgradable count, so it is refreshed
		/// here once the card is unlocked.
		/// </summary>
		public void FirstTimeUnlock(string cardName)
		{
			UserCardRecord record = GetData(cardName);
			record.level = 1;
			record.isUnlocked = true;
			// The refresh runs before the new-label flag is set and before onNewCardFound fires,
			// so the cached upgradable count is already current when that event is raised.
			RefreshUpgradableCardsCount (cardName, record);
			record.isNewLabelActive = true;
			if( onNewCardFound != null)
				onNewCardFound(cardName, record);
		}


		public override void AfterLoad()
		{
			foreach( KeyValuePair< string, object > card in this.data ) {
				UserCardRecord record = card.Value as UserCardRecord;
				if ( record != null ) {
					record.onLevelChanged += (UserCardRecord userCard, int count) => {
						OnCardLevelChangedHandler(userCard.cardName, userCard);
					};

					record.onCountChanged += (UserCardRecord userCard, int count) => {
						OnCardCountChangedHandler(userCard.cardName, userCard);
					};
				}
			}
		}
	}
}
