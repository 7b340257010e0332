/*
 * Shows a crate's contents for the player's current ascension tier, its price and a buy button.
 * Initialize picks the tier reward and turns its card and soft-currency items into range and
 * minimum-count labels. It enables buy only when the price is in Soft or Premium currency and the
 * player can afford it. The handlers run the stored callback and close through DialogBase, and
 * subclasses may override them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNix;

namespace QuestForBuds
{
  public class CrateDialog : DialogBase
  {
    [Header("Crate Dialog References")]
    [SerializeField] protected TextMeshProUGUI _title;
    [SerializeField] protected Image           _image;
    [SerializeField] protected TextMeshProUGUI _guanoAmountRange;
    [SerializeField] protected TextMeshProUGUI _cardsAmountRange;
    [SerializeField] protected GameObject      _minEpicAmountObject;
    [SerializeField] protected TextMeshProUGUI _minEpicAmount;
    [SerializeField] protected TextMeshProUGUI _minRareAmount;
    [SerializeField] protected TextMeshProUGUI _cost;
    [SerializeField] protected Button          _buyButton;
    [SerializeField] protected Button          _closeButton;

    protected System.Action _closeButtonCallback;
    protected System.Action _buyButtonCallback;

    public void Initialize(CrateItem crateItem, CdCrateData crateData, StorePrice price, System.Action cancelCallback, System.Action okCallback)
    {
      if (_closeButton != null)
      {
        _closeButton.onClick.AddListener(HandleCancelButtonPress);
      }

      _closeButtonCallback = cancelCallback;
      _buyButtonCallback   = okCallback;

      string title = crateItem.Name;

      string guanoAmountRange = string.Empty;
      string cardAmountRange  = string.Empty;
      string minEpicAmount    = string.Empty;
      string minRareAmount    = string.Empty;

      // The wallet's ascension amount, truncated to int, selects which tier's rewards are shown.
      int ascensionLevel = (int)EtSingletonComponent<CdGameManager>.instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
      CdTierRewardData tierReward = crateData.GetTierReward(ascensionLevel);

      // If the tier holds several random card items, the last one sets the card labels. A tier
      // with none leaves those labels empty.
      foreach (BaseItem item in tierReward.Items)
      {
        CdRandomCardItem randomCardItem = item as CdRandomCardItem;
        if (randomCardItem != null)
        {
          cardAmountRange            = string.Format("{0}-{1}", randomCardItem.QuantityMin, randomCardItem.QuantityMax);
          // The minimum epic count is guaranteed distinct epics times minimum copies of each: 2
          // distinct with 3 copies gives "x6".
          float minimumEpicCount     = randomCardItem.GetGuaranteedDisctinctCardCount(Rarety.Epic) * randomCardItem.GetMinimumCardCopyCount(Rarety.Epic);
          minEpicAmount              = "x" + minimumEpicCount;
          float minimumRareCount     = randomCardItem.GetGuaranteedDisctinctCardCount(Rarety.Rare) * randomCardItem.GetMinimumCardCopyCount(Rarety.Rare);
          minRareAmount              = "x" + minimumRareCount;
        }
        else
        {
          CdCurrencyItem currencyItem = item as CdCurrencyItem;
          if (currencyItem != null && currencyItem.CurrencyType == CurrencyType.Soft)
          {
            guanoAmountRange = string.Format("{0}-{1}", currencyItem.QuantityMin, currencyItem.QuantityMax);
          }
        }
      }

      if (_title != null)
      {
        _title.text = title;
      }

      if (_image != null && crateItem.Sprite != null)
      {
        _image.sprite = crateItem.Sprite;
      }

      if (_guanoAmountRange != null)
      {
        _guanoAmountRange.text = guanoAmountRange;
      }

      if (_cardsAmountRange != null)
      {
        _cardsAmountRange.text = cardAmountRange;
      }

      if (_minEpicAmount != null)
      {
        _minEpicAmount.text = minEpicAmount;
        // The check compares the formatted string, so an empty label (no random card item) counts
        // as nonzero and shows the object.
        if (minEpicAmount != "x0")
        {
          _minEpicAmountObject.SetActive(true);
        }
        else
        {
          _minEpicAmountObject.SetActive(false);
        }
      }


      if (_minRareAmount != null)
      {
        _minRareAmount.text = minRareAmount;
      }


      if (_cost != null)
      {
        // For any other currency the cost text keeps its prefab value.
        if (price.currency == CurrencyType.Soft || price.currency == CurrencyType.Premium)
        {
          _cost.text = price.cost.ToString();
        }
      }

      if (_buyButton != null)
      {
        _buyButton.onClick.AddListener(HandleBuyButtonPress);
        // Example: a Soft price of 500 with 450 Soft owned gives a disabled button. Any other
        // currency disables it regardless of balance.
        _buyButton.interactable = (price.currency == CurrencyType.Soft || price.currency == CurrencyType.Premium) &&
                                  EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(price.currency) >= price.cost;
      }
    }

    protected virtual void OnDestroy()
    {
      _closeButtonCallback = null;
      _buyButtonCallback   = null;
    }

    public virtual void HandleCancelButtonPress()
    {
      // Cancel plays its sound before the callback, while buy plays its sound after the callback.
      // Both close last.
      EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton");

      if (_closeButtonCallback != null)
      {
        _closeButtonCallback();
      }

      Close();
    }

    public virtual void HandleBuyButtonPress()
    {
      if (_buyButtonCallback != null)
      {
        _buyButtonCallback();
      }

      EtSingletonComponent<AudioManager>.instance.PlaySound("OtherCrates");

      Close();
    }
  }
}
