/*
 * Shows a discounted store pack for one billing product and starts its purchase. Initialize looks
 * the product up by its platform id and fills the labels from it. The buy button subscribes to
 * BillingPlugin's purchase event only for the length of a purchase, and the result handler closes
 * the dialog only when this product is bought without error. Every close path goes through
 * OnClosed, which plays the close sound.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyerPackDialog : DialogBase
{
	[SerializeField] protected TextMeshProUGUI	_title;
	[SerializeField] protected Image			_image;
	[SerializeField] protected TextMeshProUGUI	_quantity;
	[SerializeField] protected TextMeshProUGUI	_cost;
	[SerializeField] protected TextMeshProUGUI	_originalPrice;
	[SerializeField] protected TextMeshProUGUI	_discount;
	[SerializeField] protected Button			_buyButton;
	[SerializeField] protected Button			_closeButton;
	
	protected System.Action			_closeButtonCallback;
	protected System.Action			_buyButtonCallback;
	
	protected ProductId					_productId;
	protected BillingPlugin.Product		_product;

	public void Initialize(string title, int discountPercent, ProductId productId, System.Action cancelCallback, System.Action okCallback, Color[] quantityColors = null)
	{
		if (productId == null)
		{
			Debug.LogError("BuyerPackDialog.Initialize: productId is null. Valid value expected.");
			// Returning here leaves the callbacks unset, and this method adds no button listeners.
			return;
		}
		
		this._productId			= productId;
		this._product			= EtSingletonComponent<BillingPlugin>.Instance.GetProductById(productId.currentPlatformProductId);

		this._closeButtonCallback	= cancelCallback;
		this._buyButtonCallback		= okCallback;

		if (this._title != null)
		{
			this._title.text = title;
		}
		
		if (this._image != null && this._product != null && this._product.inGameItems.Length > 0)
		{
			this._image.sprite = this._product.inGameItems[0].Sprite;
		}
		
		if (this._quantity != null && this._product != null && this._product.inGameItems.Length > 0)
		{
			// Shows only the first in-game item's minimum quantity, prefixed with "*".
			this._quantity.text = "*" + this._product.inGameItems[0].QuantityMin;
			if (quantityColors != null && quantityColors.Length > 0)
			{
				this._quantity.color = quantityColors[0];
 			}
 		}
		
		if (this._cost != null && this._product != null)
		{
			this._cost.text = this._product.localizedPrice;
		}
		
		if (this._discount != null && this._product != null)
		{
			this._discount.text = discountPercent + "% OFF!";
		}
		
		if (this._originalPrice != null && this._product != null)
		{
			// Scales the charged price up by the discount percent. With price 4.99 and 20, the
			// factor is 1.2 and the label reads "5.99" (5.988 rounded to two decimals).
			double discount = 1 + (double)discountPercent * 0.01;
			double originalPrice = this._product.price * discount;
			this._originalPrice.text = string.Format("{0:F2}", originalPrice);
		}
		
		if (this._buyButton != null && this._product != null)
		{
			this._buyButton.onClick.AddListener(HandleBuyButtonPress);
			
			// An unavailable product keeps the buy button visible but unclickable.
			if (!this._product.isAvailableToPurchase)
			{
				this._buyButton.interactable = false;
			}
			else
			{
				this._buyButton.interactable = true;
			}
		}
		
		if (this._closeButton != null)
		{
			this._closeButton.onClick.AddListener(HandleCancelButtonPress);
		}
		
		EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
	}
	
	protected override	void	OnClosed(DialogBase dialog)
	{
		EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton");
		
		base.OnClosed(dialog);
	}

	public void HandleCancelButtonPress()
	{
		if (this._closeButtonCallback != null)
		{
			this._closeButtonCallback();
		}

		Close();
	}
	
	public void HandleBuyButtonPress()
	{
		if (!EtSingletonComponent<BillingPlugin>.Instance.isPurchasingProduct)
		{
			// Removing before adding keeps the static event from holding this handler twice if buy
			// is pressed again. If PurchaseProduct reports that nothing started, the handler is
			// removed at once so it is not left subscribed.
			BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;
			BillingPlugin.OnPurchaseProduct += HandleProductPurchaseEvent;
			bool purchaseInProgress = EtSingletonComponent<BillingPlugin>.Instance.PurchaseProduct(_productId);
			if (!purchaseInProgress)
			{
				BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;
			}
		}
	}
	
	protected	void	HandleProductPurchaseEvent(BillingPlugin.Product product, string transactionID, string error)
	{
		// Unsubscribes before any check, so any result, whether for another product or a failure,
		// ends this dialog's interest. A failed purchase leaves the dialog open for another try.
		BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;

		if (product == null || this._productId == null)
		{
			return;
		}
		
		if (product.productId != this._productId.currentPlatformProductId)
		{
			return;
		}
		
		if (!string.IsNullOrEmpty(error))
		{
			return;
		}
		
		this.Close();
	}
}
