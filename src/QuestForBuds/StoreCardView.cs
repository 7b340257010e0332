/*
 * Shows one card offered in the store. The view picks its ShopCardRecord from
 * availableCardsInStore by its sibling index under its parent, so the order of the sibling views
 * must match that list. Refresh resolves the card data, the owned-card record and a price derived
 * from rarity and remaining count, and enables the button only when the wallet covers that price.
 * ShowDetailedView buys at once with no dialog: it decrements the remaining count, spends the
 * currency, adds one card with tracking info, unlocks the card on its first purchase, then
 * refreshes and may show a one-shot tutorial sequence.
 */
using SoltaVex.PlotPoints;
using System;
using System.Collections.Generic;
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
	public class StoreCardView : StoreItemViewBase
	{
		[SerializeField] protected PlayerCardView _cardView;

		[Header("Tutorial sequence(s)")]
		[SerializeField] PlotPointSequenceData _firstCardPurchasedSequence;

		protected CardData _cardData;

		/// <summary>
		/// Set by Refresh and read by ShowDetailedView, so Refresh must run before the button is
		/// clicked.
		/// </summary>
		private StorePrice _guanoCost;

		/// <summary>
		/// If the sibling index is past the end of the list, the view returns and keeps its
		/// previous display.
		/// </summary>
		public override void Refresh()
		{
			int siblingIndex = transform.GetSiblingIndex();
			List<ShopCardRecord> availableCards = CdGameManager.Instance.userData.availableCardsInStore;
			
			if (siblingIndex >= availableCards.Count)
				return;
			
			ShopCardRecord shopCardData = availableCards[siblingIndex];
			string cardName = shopCardData.CardName;
			
			Array cardTypes = Enum.GetValues(typeof(CardType));
			// Tries every CardType except Undefined. If the name exists under several types, the
			// last matching type in enum order wins. If no type matches, _cardData keeps its
			// earlier value, which is null on the first run.
			for (int i = 0; i < cardTypes.Length; i++)
			{
				CardType crntCardType = (CardType)cardTypes.GetValue(i);
				
				if (crntCardType == CardType.Undefined)
					continue;
				
				if (!CdDatabaseDataProvider.Instance.ContainsCard(crntCardType, cardName))
					continue;
				
				_cardData = CdDatabaseDataProvider.Instance.GetCard(crntCardType, cardName);
			}
			UserCardRecord cardData = CdGameManager.Instance.userData.ownedCards.GetData(_cardData.name);
			
			
			_cardView.SetData(_cardData, cardData);
			if (_nameLabel != null)
			{
				_nameLabel.text = cardName;
			}
			
			// The price depends on RemainingForPurchase as well as rarity, so after a purchase the
			// Refresh call can show a different price.
			_guanoCost = CdDatabaseDataProvider.Instance.StoreCostData.GetPriceForRarity(_cardData.Rarety, shopCardData.RemainingForPurchase);
			
			_costLabel.text = string.Format("{0}", _guanoCost.cost);
			
			_detailedViewButton.interactable = CdGameManager.Instance.userData.wallet.GetAmount(_guanoCost.currency) >= _guanoCost.cost;
		}

		protected override void ShowDetailedView()
		{
			// check if player has sufficient cash
			if (CdGameManager.Instance.userData.wallet.GetAmount(_guanoCost.currency) < _guanoCost.cost)
				return;

			// Looks the record up again by sibling index, with the same out-of-range guard that
			// Refresh uses.
			int siblingIndex = transform.GetSiblingIndex();
			List<ShopCardRecord> availableCards = CdGameManager.Instance.userData.availableCardsInStore;

			if (siblingIndex >= availableCards.Count)
				return;

			ShopCardRecord shopCardData = availableCards[siblingIndex];
			shopCardData.RemainingForPurchase -= 1;

			// The source becomes "store_" followed by the card type name, and it is shared by both
			// tracking records below.
			string source = EnumHelper.GetCardTypeFromCardData(_cardData).ToString();
			string fullSource = "store_" + source;

			// Currency Spent transaction
			SoltaVex.Services.Mentor.MentorInfo trackData;
			trackData = new SoltaVex.Services.Mentor.MentorInfo();
			trackData.currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(_guanoCost.currency);
			// The tracked amount is negative, matching the negative delta passed to
			// UpdateCurrencyAmount.
			trackData.amount      = -_guanoCost.cost;
			trackData.source      = fullSource;
			trackData.itemType    = source;
			trackData.itemName    = _cardData.name;
			trackData.itemAmount  = 1;
			CdGameManager.Instance.userData.UpdateCurrencyAmount(_guanoCost.currency, -_guanoCost.cost, trackData);

			// Earn Card transaction
			trackData               = new SoltaVex.Services.Mentor.MentorInfo();
			trackData.currencyName  = "cards";
			trackData.amount        = 1;
			trackData.source        = fullSource;
			trackData.itemType      = source;
			trackData.itemName      = _cardData.name;
			CdGameManager.Instance.userData.ownedCards.AddCardCount(_cardData.name, 1, trackData);

			// Checked after AddCardCount, so a card that is still locked after the count is added
			// gets its first-time unlock.
			if (!CdGameManager.Instance.userData.ownedCards.GetData(_cardData.name).isUnlocked)
			{
				CdGameManager.Instance.userData.ownedCards.FirstTimeUnlock(_cardData.name);
			}

			AudioManager.instance.PlaySound("GuanoSpent");
			Refresh();

			// check display for cards sequence
			if (_firstCardPurchasedSequence != null && !CdGameManager.instance.userData.isOneShotSequenceAlreadyDisplayed(_firstCardPurchasedSequence))
			{
				// The sequence is marked as displayed before it is shown, so it appears at most
				// once.
				CdGameManager.instance.userData.MarkSequenceAsDisplayed(_firstCardPurchasedSequence);
				PlotPointDialog.ShowOverlaySequence(_firstCardPurchasedSequence);
			}
		}
	}
}
