/*
 * Shows one currency's wallet amount in a TextMeshPro label and redraws it on any wallet amount or
 * offset change for that currency. Initialize subscribes and draws, and OnDestroy unsubscribes.
 * Each redraw rereads the amount with offset from the wallet instead of trusting the event value,
 * clamps negatives to zero unless _showNegative is set, adds _offset, and formats by display type.
 */
using TMPro;
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
public class CurrencyReadout : MonoBehaviour
{
    [SerializeField] CurrencyType _currencyType = CurrencyType.Soft;
    [SerializeField] TextMeshProUGUI _currencyLabel;
    /// <summary>
    /// Added to the displayed number after the negative clamp, so the shown value can still be
    /// below zero.
    /// </summary>
    [SerializeField] int _offset;

    enum DisplayType
    {
        WholeNumbers,
        Decimal,
        ShortSymbol,
        LongSymbol
    }

    [SerializeField] DisplayType _displayType;
    [SerializeField] TextMeshProUGUI _separateUnitsLabel;

    [SerializeField] bool _showNegative;

    private void OnDestroy()
    {
        if (CdGameManager.Instance != null)
        {
            if (CdGameManager.Instance.userData != null)
            {
                CdGameManager.Instance.userData.wallet.onAmountChanged -= OnAmountChanged;
                CdGameManager.Instance.userData.wallet.onCurrencyOffsetChanged -= OnCurrencyOffsetChanged;
            }
        }
    }

    /// <summary>
    /// Nothing is shown until this runs. Calling it twice subscribes the handlers twice.
    /// </summary>
    public void Initialize()
    {
        if (CdGameManager.Instance != null)
        {
            if (CdGameManager.Instance.userData != null)
            {
                CdGameManager.Instance.userData.wallet.onAmountChanged += OnAmountChanged;
                CdGameManager.Instance.userData.wallet.onCurrencyOffsetChanged += OnCurrencyOffsetChanged;
                Refresh(_currencyType, CdGameManager.Instance.userData.wallet.GetAmountWithOffset(_currencyType));
            }
        }
    }

    void OnAmountChanged(CurrencyType type, float amount)
    {
        Refresh(type, amount);
    }

    void OnCurrencyOffsetChanged(CurrencyType type)
    {
        Refresh(type);
    }

    void Refresh(CurrencyType type, float amount = 0.0f)
    {
        // Events for other currencies are ignored, and the amount parameter is always overwritten
        // by a fresh wallet read.
        if (type != _currencyType) return;

        amount = CdGameManager.Instance.userData.wallet.GetAmountWithOffset(_currencyType);
        if (!_showNegative && amount < 0)
        {
            amount = 0;
        }

        if (_displayType == DisplayType.ShortSymbol || _displayType == DisplayType.LongSymbol)
        {
            // With a separate units label, the number and its symbol go to two labels; otherwise
            // one label carries both.
            if (_separateUnitsLabel != null)
            {
                _currencyLabel.text = FormattingUtilities.GetFormattedNumber(amount + _offset, true, false, true, true, true, 3);
                _separateUnitsLabel.text = FormattingUtilities.GetSymbol(amount + _offset, _displayType == DisplayType.LongSymbol, true);
            }
            else
            {
                _currencyLabel.text = FormattingUtilities.GetFormattedNumber(amount + _offset, true, true, _displayType == DisplayType.LongSymbol, false, false, 12);
            }
            
        }
        else if (_displayType == DisplayType.Decimal)
        {
            _currencyLabel.text = FormattingUtilities.GetFullNumberWithComma(amount + _offset);
            if (_separateUnitsLabel != null)
            {
                _separateUnitsLabel.text = string.Empty;
            }
        }
        else
        {
            // WholeNumbers truncates toward zero before the offset is added. Example: 12.9 with
            // offset 1 shows 13.
            _currencyLabel.text = FormattingUtilities.GetFullNumberWithComma(((int)amount) + _offset);
            if (_separateUnitsLabel != null)
            {
                _separateUnitsLabel.text = string.Empty;
            }
        }

    }
}
}
