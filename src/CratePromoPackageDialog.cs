/*
 * Presents a real-money package that contains a crate, reusing CrateDialog's layout. Initialize
 * fills per-item icons and quantities, lets CrateDialog fill the crate details, then overwrites
 * the title, price and buy state from the billing product. The buy override starts a store
 * purchase in place of CrateDialog's callback and closes on a successful result for this product.
 */
using ElriNix;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CratePromoPackageDialog : CrateDialog
{
  [Header("Crate Package Dialog References")]
  [SerializeField] protected Image[]          _packageIcons;
  [SerializeField] protected TextMeshProUGUI[] _packageQuantityTexts;

  protected ProductId            _productId;
  protected BillingPlugin.Product _product;

  public void Initialize(ProductId productId, System.Action cancelCallback, Color[] quantityColors = null)
  {
    _productId = productId;
    _product   = EtSingletonComponent<BillingPlugin>.Instance.GetProductById(productId.currentPlatformProductId);

    CrateItem crateItem = null;

    // When several items are crates, the last one found is used. An item gets an icon only if an
    // icon slot exists at its index, and a quantity text only if both an icon slot and a text slot
    // exist there.
    for (int i = 0; i < _product.inGameItems.Length; ++i)
    {
      if ((_product.inGameItems[i] as CrateItem) != null)
      {
        crateItem = _product.inGameItems[i] as CrateItem;
      }

      if (i < _packageIcons.Length)
      {
        _packageIcons[i].sprite = _product.inGameItems[i].Sprite;
        if (i < _packageQuantityTexts.Length)
        {
          _packageQuantityTexts[i].text = "x" + _product.inGameItems[i].QuantityMin;
          if (quantityColors != null && i < quantityColors.Length)
          {
            _packageQuantityTexts[i].color = quantityColors[i];
          }
        }
      }
    }

    if (crateItem != null)
    {
      // The zero Real price makes CrateDialog leave the cost text unchanged and disable buy. The
      // lines below run afterwards and replace both. Without a crate item the base call is
      // skipped, so no button listeners are added.
      base.Initialize(crateItem, crateItem.crate, new StorePrice(CurrencyType.Real, 0), cancelCallback, null);
    }

    if (_title != null)
    {
      _title.text = _product.name;
    }

    if (_cost != null)
    {
      _cost.text = _product.localizedPrice;
    }

    if (_buyButton != null)
    {
      if (!_product.isAvailableToPurchase)
      {
        _buyButton.interactable = false;
      }
      else
      {
        _buyButton.interactable = true;
      }
    }

    EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
  }

  protected override void OnClosed(DialogBase dialog)
  {
    EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton");
    base.OnClosed(dialog);
  }

  public override void HandleBuyButtonPress()
  {
    if (!EtSingletonComponent<BillingPlugin>.Instance.isPurchasingProduct)
    {
      BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;
      // Removing then adding avoids a double handler on repeated presses, and a purchase that does
      // not start unsubscribes at once.
      BillingPlugin.OnPurchaseProduct += HandleProductPurchaseEvent;
      bool purchaseInProgress = EtSingletonComponent<BillingPlugin>.Instance.PurchaseProduct(_productId);
      if (!purchaseInProgress)
      {
        BillingPlugin.OnPurchaseProduct -= HandleProductPurchaseEvent;
      }
      EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
    }
  }

  protected void HandleProductPurchaseEvent(BillingPlugin.Product product, string transactionID, string error)
  {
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
