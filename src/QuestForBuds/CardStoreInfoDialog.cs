/*
 * Fills a store card popup from one card's data and the player's saved state, and raises
 * onPurchasePressed when the purchase control is used; the purchase itself is left to whatever
 * listens. SetCard is meant to run before the dialog is shown, and OnClose destroys the whole
 * dialog object.
 */
using ElriNix;

using UnityEngine;
using UnityEngine.UI;


namespace QuestForBuds
{
	public class CardStoreInfoDialog : DialogBase
	{
		#region Events

		public event System.Action onPurchasePressed;

		#endregion

		#region Editor fields

		[SerializeField] private Text		_title;
		[SerializeField] private Text		_cost;
		[SerializeField] private Text		_rarity;
		[SerializeField] private Text		_action;
		[SerializeField] private Image		_image;
		[SerializeField] private Button		_buyButton;
		[SerializeField] protected Text		_progressionLabel;
		[SerializeField] protected Image	_progressionImage;

		#endregion

		#region Operations

		public void SetCard(CardData card)
		{
			_title.text  = card.name;
			_image.sprite = card.Icon;
			_rarity.text = card.Rarety.ToString();

			// The store record is picked by the rarity's integer value, and its
			// RemainingForPurchase count feeds the price lookup, so the price can change as copies
			// are bought.
			ShopCardRecord	cardShop = EtSingletonComponent<CdGameManager>.Instance.userData.availableCardsInStore[(int)card.Rarety];
			StorePrice		price = EtSingletonComponent<CdDatabaseDataProvider>.Instance.StoreCostData.GetPriceForRarity(card.Rarety, cardShop.RemainingForPurchase);
			_cost.text = string.Format("{0}", price.cost);
			// Buying is enabled only when the balance in the price's own currency covers the cost;
			// an equal amount counts as enough.
			_buyButton.interactable = (EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(price.currency) >= price.cost);

			UserCardRecord	userData = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(card.name);
			CardType?		cardType = CardManager.CardTypeFromCard(card);
			if (cardType != null)
			{
				CdCardUpgradeStatData cardUpgradeStatData = EtSingletonComponent<CdDatabaseDataProvider>.Instance
					.GetCardsProgression((CardType)cardType).GetStats(card.Rarety, userData.level);
				// For example, 3 owned of 10 needed gives a fill of 0.3 and the label "3/10".
				_progressionImage.fillAmount = (float)userData.count/cardUpgradeStatData.NbCards;
				_progressionLabel.text = string.Format("{0}/{1}", userData.count, cardUpgradeStatData.NbCards);
			}
			else
			{
				_progressionImage.fillAmount = 0;
				_progressionLabel.text = string.Format("{0}/?", userData.count);
			}

			// Only strain cards set the action text; for other cards the label keeps whatever it
			// held before.
			StrainData strain = card as StrainData;
			if (strain != null)
			{
				_action.text = strain.StrainAsString;
			}
		}

		public void OnClose()
		{
			Destroy(gameObject);
		}

		public void OnPurchase()
		{
			if (onPurchasePressed != null)
			{
				onPurchasePressed();
			}
		}

		#endregion
	}
}
