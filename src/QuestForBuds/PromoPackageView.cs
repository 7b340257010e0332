/*
 * Drives one promo-pack tile in the store. Refresh looks up the billing product for the serialized
 * product id, enables the details button only while promoAvailableForPurchase passes, and fills
 * the price, item icons and tinted quantities. Update rewrites the countdown label every frame
 * from the billing plugin's remaining promo time. While enabled, the tile refreshes itself
 * whenever a purchase flow starts or ends. Initialize wires the details button to ShowSaleDialog,
 * which opens a confirmation dialog chosen by the pack type and passes per-item quantity colours
 * from GetQuantityColor.
 */
using System;
using UnityEngine;
using ElriNix;
using UnityEngine.UI;
using TMPro;
using SoltaVex.Services.Mentor;


namespace QuestForBuds
{
	public class PromoPackageView : MonoBehaviour
	{
		#region States
		/// <summary>
		/// Selects which dialog prefab and heading ShowSaleDialog opens for this tile.
		/// </summary>
		public enum PromoPack
		{
			STARTER_PACK,
			GUANO_PACK,
			GEMS_PACK
		}
		#endregion


		#region Inspector Variables

		[SerializeField]
		protected Button _detailsButton;
		[SerializeField]
		protected TextMeshProUGUI _costLabel;
		[SerializeField]
		protected TextMeshProUGUI _timerText;
		[SerializeField]
		protected PromoPack _promoPackType;
		[SerializeField]
		protected ProductId _productId;
		
		//Package Items
		[SerializeField]
		protected Image[] _packageIcons;
		/// <summary>
		/// Quantity labels pair with _packageIcons by index. Refresh fills a label only when an
		/// icon slot with the same index also exists, so labels beyond the icon count are never
		/// written.
		/// </summary>
		[SerializeField]
		protected TextMeshProUGUI[] _packageQuantities;
		
	
		#endregion


		#region MonoBehaviour functions
		/// <summary>
		/// Subscriptions live only between OnEnable and OnDisable, so a disabled tile does not
		/// refresh on purchase flow events.
		/// </summary>
		void OnEnable()
		{
			BillingPlugin.OnPurchaseFlowStart += HandlePurchaseFlowStartEvent;
			BillingPlugin.OnPurchaseFlowEnd += HandlePurchaseFlowEndEvent;
		}

		void OnDisable()
		{
			BillingPlugin.OnPurchaseFlowStart -= HandlePurchaseFlowStartEvent;
			BillingPlugin.OnPurchaseFlowEnd -= HandlePurchaseFlowEndEvent;
		}
		#endregion
		
		#region Public methods
		public void Initialize()
		{
			// register for view events
			_detailsButton.onClick.AddListener(HandleDetailsViewClicked);
		}
		#endregion

		#region Promo Timer
		/// <summary>
		/// The checks run in order and stop at the first failure. RefreshPromoSettings is only
		/// reached once the tutorial is done and the product exists and can be bought, and it runs
		/// before the user-data promo flags are read. The last check limits the promo to the one
		/// product whose id matches currentPromoId.
		/// </summary>
		public bool promoAvailableForPurchase()
		{
			if (!CdGameManager.Instance.isTutorialComplete)
				return false;
			
			BillingPlugin.Product product = BillingPlugin.instance.GetProductById(_productId.currentPlatformProductId);
			if (null == product)
				return false;

			if (!product.isAvailableToPurchase) 
				return false;

			BillingPlugin.instance.RefreshPromoSettings();

			if (!CdGameManager.Instance.userData.isPromoActivePeriod)
				return false; //No promo

			if (CdGameManager.Instance.userData.currentPromoId != product.productId)
				return false; //not current promo

			return true;
		}
		#endregion
		
		#region General Acvitivy
		public void Refresh()
		{
			BillingPlugin.Product product = BillingPlugin.instance.GetProductById(_productId.currentPlatformProductId);
			// When billing is not initialized or the product is unknown, the button is disabled
			// and billing initialization is started. The labels keep whatever they showed before.
			if (!BillingPlugin.Instance.isInitialized || null == product)
			{
				_detailsButton.interactable = false;
				BillingPlugin.instance.Initialize();
			}
			else
			{
				if (promoAvailableForPurchase()) 
				{
					_detailsButton.interactable = true;
				}
				else //if not show promo
				{
					_detailsButton.interactable = false;
					if (_timerText != null)
					{
						_timerText.text = string.Empty;
					}
				}
				if (_costLabel != null)
				{
					_costLabel.text = product.localizedPrice;
				}
				
				// Loops over the product's items but only writes slots that exist. For example,
				// with 3 items and 2 icons, the third item is not shown.
				for (int i = 0; i < product.inGameItems.Length; i++)
				{
					if (_packageIcons.Length > i)
					{
						_packageIcons[i].sprite = product.inGameItems[i].Sprite;
						
						if (_packageQuantities.Length > i)
						{
							// Shows the minimum quantity with an "x" prefix, so a QuantityMin of
							// 50 reads "x50".
							_packageQuantities[i].text = "x" + product.inGameItems[i].QuantityMin;
							
							// A null colour means there is no dictionary key for this item kind,
							// so the label falls back to white.
							Color? color = GetQuantityColor(product.inGameItems[i]);
							
							if(color != null)
							{
								_packageQuantities[i].color = (Color)color;
							}
							else
							{
								_packageQuantities[i].color = Color.white;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs every frame. TimeSpan.MinValue from the plugin means there is no timer, and the
		/// label is blanked.
		/// </summary>
		void Update()
		{
			if (_timerText != null)
			{
				TimeSpan timerTime = BillingPlugin.instance.promoPeriodRemainingTime ;
				if (timerTime != TimeSpan.MinValue)
				{
					_timerText.text = FormattingUtilities.FormatTime(timerTime);
				} 
				else
				{
					_timerText.text = string.Empty;
				}
			}
		}
		#endregion
		
		#region Protected methods
		/// <summary>
		/// Builds a ColorDictionary key from the item kind. A crate uses a fixed key. A card uses
		/// "Sale_&lt;rarity&gt;_Quantity", so Rare gives "Sale_Rare_Quantity". A currency item uses
		/// "Sale_&lt;currency type&gt;_Quantity". Other item kinds, and enum values without a case
		/// (such as CurrencyType.Real), return null.
		/// </summary>
		protected Color? GetQuantityColor(BaseItem item)
		{
			Color? color = null;

			if (item as CrateItem != null)
			{
				color = ColorDictionary.GetColor("Sale_Crate_Quantity");
			}
			else if (item as CardItem != null)
			{
				CardItem cardItem = item as CardItem;

				switch (cardItem.Card.Rarety)
				{
				case Rarety.Common:
					color = ColorDictionary.GetColor("Sale_" + Rarety.Common.ToString() + "_Quantity");
					break;
					
				case Rarety.Rare:
					color = ColorDictionary.GetColor("Sale_" + Rarety.Rare.ToString() + "_Quantity");
					break;
				
				case Rarety.Epic:
					color = ColorDictionary.GetColor("Sale_" + Rarety.Epic.ToString() + "_Quantity");
					break;
					
				case Rarety.Legendary:
					color = ColorDictionary.GetColor("Sale_" + Rarety.Legendary.ToString() + "_Quantity");
					break;
				}
			}
			else if (item as CdCurrencyItem != null)
			{
				CdCurrencyItem currencyItem = item as CdCurrencyItem;

				switch (currencyItem.CurrencyType)
				{
				case CurrencyType.Premium:
					color = ColorDictionary.GetColor("Sale_" + CurrencyType.Premium.ToString() + "_Quantity");
					break;
					
				case CurrencyType.Soft:
					color = ColorDictionary.GetColor("Sale_" + CurrencyType.Soft.ToString() + "_Quantity");		
					break;
				
				case CurrencyType.Game:
					color = ColorDictionary.GetColor("Sale_" + CurrencyType.Game.ToString() + "_Quantity");
					break;
				}
			}
			return color;
		}
		#endregion
		
		#region Private Methods
		
		protected void HandleDetailsViewClicked()
		{
			ShowSaleDialog();
		}

		/// <summary>
		/// Builds one colour per product item with the same white fallback as Refresh, then opens
		/// the dialog that matches _promoPackType.
		/// </summary>
		public void ShowSaleDialog()
		{
			BillingPlugin.Product product = BillingPlugin.Instance.GetProductById(_productId.currentPlatformProductId);

			Color[] itemQuantityColors = new Color[product.inGameItems.Length];
			
			for (int i = 0; i < product.inGameItems.Length; i++)
			{
				Color? color = GetQuantityColor(product.inGameItems[i]);
				
				if(color != null)
				{
					itemQuantityColors[i] = (Color)color;
				}
				else
				{
					itemQuantityColors[i] = Color.white;
				}
			}

			// STARTER_PACK opens the crate promo dialog. GUANO_PACK and GEMS_PACK share the
			// single-item dialog, with different headings and the same numeric argument. Any other
			// value opens nothing.
			switch (_promoPackType)
			{
			case PromoPack.STARTER_PACK:
			{
				CratePromoPackageDialog dialog = ScreenManager.Instance.ShowDialogSync<CratePromoPackageDialog>("Prefabs/PopUps/Starter Pack Purchase Confirmation Popup", true, false);
				dialog.Initialize(_productId, null , itemQuantityColors);
			}
				break;
			case PromoPack.GUANO_PACK:
			{
				BuyerPackDialog dialog = ScreenManager.Instance.ShowDialogSync<BuyerPackDialog>("Prefabs/PopUps/Single Item Pack Purchase Confirmation Popup", true, false);
				dialog.Initialize("BAT SHIT CRAZY DEAL!", 33, _productId, null, null, itemQuantityColors);
			}
				break;
			case PromoPack.GEMS_PACK:
			{
				BuyerPackDialog dialog = ScreenManager.Instance.ShowDialogSync<BuyerPackDialog>("Prefabs/PopUps/Single Item Pack Purchase Confirmation Popup", true, false);
				dialog.Initialize("THE FAMILY JEWELS!", 33, _productId, null, null, itemQuantityColors);
			}
				break;
			default:
				break;
			}
		}
		
		/// <summary>
		/// Both the start and the end of a purchase flow refresh the tile, so the button state
		/// follows the purchase.
		/// </summary>
		protected void HandlePurchaseFlowStartEvent() 
		{
			Refresh();
		}
		
		protected void HandlePurchaseFlowEndEvent() 
		{
			Refresh();
		}
		#endregion
	}
}
