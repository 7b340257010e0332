/*
 * Shows one store offer defined by the serialized _reward and _price. Real-money offers take their
 * label and button state from the billing product for _productId and buy through
 * BillingPlugin.PurchaseProduct. An offer paid with in-game currency opens an image confirmation
 * dialog for currency rewards or a crate dialog for crates, and each dialog's confirm callback
 * grants the reward and deducts the price with tracking info. A cost of zero or less takes the
 * free crate path, which spends one stacked free crate. Purchase-flow events, subscribed from
 * Awake until OnDestroy, refresh real-money offers.
 */
using System;
using ElriNix;
using TMPro;
using UnityEngine;

namespace QuestForBuds
{
	public class StoreItemView : StoreItemViewBase
	{
		/// <summary>
		/// Its currency selects the purchase path, and a cost of zero or less marks the offer as
		/// free.
		/// </summary>
		[SerializeField] protected StorePrice _price;

		[Tooltip("Only if _price currency is set to Real.")]
		[SerializeField] protected ProductId _productId;
		
		[SerializeField] protected TextMeshProUGUI _quantityLabel;

		protected override void Awake()
		{
			base.Awake();

			// register events
			BillingPlugin.OnPurchaseFlowStart += HandlePurchaseFlowStartEvent;
			BillingPlugin.OnPurchaseFlowEnd += HandlePurchaseFlowEndEvent;
		}

		private void OnDestroy()
		{
			// unregister events
			BillingPlugin.OnPurchaseFlowStart -= HandlePurchaseFlowStartEvent;
			BillingPlugin.OnPurchaseFlowEnd -= HandlePurchaseFlowEndEvent;
		}

		/// <summary>
		/// With no reward, every present label is blanked, the button is disabled, and the method
		/// stops.
		/// </summary>
		public override void Refresh()
		{
			if (_reward == null)
			{
				if (_nameLabel != null)
				{
					_nameLabel.text = string.Empty;
				}
				if (_quantityLabel != null)
				{
					_quantityLabel.text = string.Empty;
				}
				if (_detailedViewButton != null)
				{
					_detailedViewButton.interactable = false;
				}
				if (_costLabel != null)
				{
					_costLabel.text = string.Empty;
				}
				return;
			}
			
			
			if (_nameLabel != null)
			{
				_nameLabel.text = _reward.Name;
			}
			if (_quantityLabel != null)
			{
				// The label shows QuantityMax with a "*" prefix, while the confirmation message
				// uses QuantityMin.
				_quantityLabel.text = "*" + _reward.QuantityMax;
			}
			

			// For real money, the button is disabled while billing is uninitialized, while any
			// product purchase is in progress, or while the product cannot be bought.
			if (_price.currency == CurrencyType.Real)
			{
				BillingPlugin.Product product = BillingPlugin.instance.GetProductById(_productId.currentPlatformProductId);
				if (!BillingPlugin.instance.isInitialized || null == product)
				{
					_detailedViewButton.interactable = false;
                    _costLabel.text = string.Empty;
					BillingPlugin.instance.Initialize();
				}
				else
				{
					_costLabel.text = product.localizedPrice;
					if (BillingPlugin.Instance.isPurchasingProduct || !product.isAvailableToPurchase)
					{
						_detailedViewButton.interactable = false;
					}
					else
					{
						_detailedViewButton.interactable = true;
					}
				}
			}
			else if (_costLabel != null)
			{
				// Outside real money the button state is left as it is. A cost of 250 shows "250",
				// and a cost of 0 shows "FREE!".
				if (_price.cost > 0)
				{
					_costLabel.text = _price.cost.ToString();
				}
				else
				{
					_costLabel.text = "FREE!";
				}
			}
		}

		protected override void ShowDetailedView()
		{
			// Cost is tested before currency, so a real-money offer needs a positive cost to reach
			// PurchaseProduct. Otherwise it falls into the free crate branch.
			if (_price.cost > 0)
			{
				if (_price.currency == CurrencyType.Real)
				{
					if (!BillingPlugin.Instance.isPurchasingProduct)
					{
						// Removing the handler before adding it keeps exactly one subscription
						// even after repeated clicks.
						BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent; // make sure we only register once
						BillingPlugin.OnPurchaseProduct += HandleProductPurchaseEvent;
						// If PurchaseProduct returns false, the handler is removed again.
						if (!BillingPlugin.Instance.PurchaseProduct(_productId))
						{
							BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;
						}
					}
				}
				else
				{
					CdCurrencyItem currencyItem = _reward as CdCurrencyItem;

					if (currencyItem != null)
					{
						string sound = string.Empty;

						string title = _reward.Name + "!";
						// For a reward named "Bag" with QuantityMin 500 of Soft currency, priced
						// at 20 Premium, this gives the title "Bag!" and the message "Get 500
						// guano for 20 gems!".
						string message = "Get " + _reward.QuantityMin;

						switch (currencyItem.CurrencyType)
						{
						case CurrencyType.Soft:
							message += " guano";
							sound = "GuanoSpent";
							break;

						case CurrencyType.Premium:
							message += " gems";
							sound = "ButtonTapped";
							break;						

						default:
							// Currency types without a case show their enum name, for example "
							// Game".
							message += " " + currencyItem.CurrencyType + string.Empty;
							break;
						}

						switch (_price.currency)
						{
						case CurrencyType.Soft:
							message += " for " + _price.cost +  " guano";
							break;
							
						case CurrencyType.Premium:
							message += " for " + _price.cost +  " gems";
							break;
							
						default:
							message += " for " + _price.cost;
							break;
						}

						message += "!";

						// The Real currency was handled in the branch above, so here the check
						// reduces to comparing the balance with the cost.
						bool notEnoughCurrency = _price.currency != CurrencyType.Real && CdGameManager.Instance.userData.GetCurrencyAmount(_price.currency) < _price.cost;
						
						ImageDialog dialog = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true, false);
						dialog.Initialize(	title,
							message,
							_reward.Sprite, 
							null, 
							() => {
								// Currency Earned transaction
								string source = "store_" + _reward.Name + _reward.QuantityMin;
								// The source includes the name and the minimum quantity, such as
								// "store_Bag500". The amount GiveToPlayer returns is recorded as
								// itemAmount.
								int itemsAmount = _reward.GiveToPlayer(source, _productId.currentPlatformProductId, _reward.Name);

								// Currency Spent transaction
								SoltaVex.Services.Mentor.MentorInfo trackData = new SoltaVex.Services.Mentor.MentorInfo();
								trackData.currencyName  = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(_price.currency);
								trackData.amount        = -_price.cost;
								trackData.source        = source;
								trackData.subSource     = _productId.currentPlatformProductId;
								trackData.itemName      = _reward.Name;
								trackData.itemAmount    = itemsAmount;
								CdGameManager.Instance.userData.UpdateCurrencyAmount(_price.currency, -_price.cost, trackData);

								// Refreshes the whole store screen rather than only this view,
								// since balances shown by other tiles can change.
								ScreenManager.Instance.storeScreen.Refresh();
								return;
							}, 
							false, 
							notEnoughCurrency, 
							false, 
							null, 
							null,
							sound,
							"CloseButton");
					}
					else
					{
						CrateItem crateItem = _reward as CrateItem;

						if (crateItem != null)
						{
							CrateDialog dialog = ScreenManager.Instance.ShowDialogSync<CrateDialog>("Prefabs/PopUps/Crate Purchase Confirmation Popup", true, false);
							// The crate callback grants the crate, deducts the price with itemType
							// "crate" and an itemAmount of 1, and then refreshes only this view.
							dialog.Initialize(
								crateItem, 
								crateItem.crate, 
								_price,
								null,
								() => 
								{
									// Currency Earned transaction
									string source = "store_" + _reward.Name;
									_reward.GiveToPlayer(source, _productId.currentPlatformProductId, _reward.Name);

									// Currency Spent transaction
									SoltaVex.Services.Mentor.MentorInfo trackData = new SoltaVex.Services.Mentor.MentorInfo();
									trackData.currencyName  = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(_price.currency);
									trackData.amount        = -_price.cost;
									trackData.source        = source;
									trackData.subSource     = _productId.currentPlatformProductId;
									trackData.itemType      = "crate";
									trackData.itemName      = _reward.Name;
									trackData.itemAmount    = 1;
									CdGameManager.Instance.userData.UpdateCurrencyAmount(_price.currency, -_price.cost, trackData);

									Refresh();
								}
							);
						}
					}
				}
			}
			else // free crate
			{
				CrateItem crateItem = _reward as CrateItem;

				if (crateItem != null)
				{
					// When nextFreeCrateTime is still DateTime.MinValue, UpdateLastFreeCrate runs
					// before the stacked count is decremented.
					if (CdGameManager.Instance.userData.nextFreeCrateTime == DateTime.MinValue)
					{
						CdGameManager.Instance.userData.UpdateLastFreeCrate();
					}

					CdGameManager.Instance.userData.stackedFreeCratesCount--;

					string source = "store_" + crateItem.Name;
					// Free crates pass no product id or item name to GiveToPlayer.
					crateItem.GiveToPlayer(source, null, null);

					AudioManager.instance.PlaySound("OtherCrates");
				}
			}
		}

		/// <summary>
		/// Only real-money offers react to purchase-flow start and end.
		/// </summary>
		protected void HandlePurchaseFlowStartEvent()
		{
			if (_price.currency == CurrencyType.Real)
			{
				Refresh();
			}
		}

		protected void HandlePurchaseFlowEndEvent()
		{
			if (_price.currency == CurrencyType.Real)
			{
				Refresh();
			}
		}

		/// <summary>
		/// Unregisters itself first, so it runs at most once per subscription. It then ignores
		/// events with a null product or product id, events for other products, and events with an
		/// error, and plays the purchase sound only for this product's successful purchase.
		/// </summary>
		protected void HandleProductPurchaseEvent(BillingPlugin.Product product, System.String transactionID, System.String error) 
		{
			BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent; // unregister handler

			if (product == null || _productId == null)
				return;

			if (product.productId != _productId.currentPlatformProductId)
				return;

			if (!String.IsNullOrEmpty(error))
				return;

			AudioManager.instance.PlaySound("InAppPurchase");
		}
	}
}
