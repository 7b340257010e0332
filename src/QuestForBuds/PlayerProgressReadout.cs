/*
 * Shows progress toward the next player level as a fill bar and "current / required" text, redrawn
 * on wallet XP, level and XP offset changes. XP into the current level is the offset XP minus the
 * game manager's requiredXpForPreviousLevels, divided by the next level's requirement. Initialize
 * also wires the details button to toggle the XP details object.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{


public class PlayerProgressReadout : MonoBehaviour
{
    [SerializeField] Image _progressBar;
    [SerializeField] Text _progressText;
    /// <summary>
    /// Subtracted when computing percentage and added back for fillAmount, so the fill equals the
    /// raw fraction.
    /// </summary>
    [SerializeField] int _offset;
    [SerializeField] protected Button _displayDetailsButton;
    [SerializeField] protected GameObject _xpDetails;
    private bool _isDetailsDisplayed = false;

    /// <summary>
    /// Must run once. Repeated calls add duplicate subscriptions and duplicate click listeners.
    /// </summary>
    public void Initialize()
    {
        CdGameManager.Instance.userData.wallet.onPlayerXpChanged += OnAmountChanged;
        CdGameManager.Instance.userData.wallet.onPlayerLevelChanged += OnAmountChanged;
        CdGameManager.Instance.userData.wallet.onCurrencyOffsetChanged += OnCurrencyOffsetChanged;


        _displayDetailsButton.onClick.AddListener(() =>
        {
            _isDetailsDisplayed = !_isDetailsDisplayed;
            _xpDetails.gameObject.SetActive(_isDetailsDisplayed);
        });

        Refresh(CdGameManager.Instance.userData.wallet.GetAmountWithOffset(CurrencyType.PlayerXp));
    }

    private void OnDestroy()
    {
        if (CdGameManager.Instance != null)
        {
            if (CdGameManager.Instance.userData != null)
            {
                CdGameManager.Instance.userData.wallet.onPlayerXpChanged -= OnAmountChanged;
                CdGameManager.Instance.userData.wallet.onPlayerLevelChanged -= OnAmountChanged;
                CdGameManager.Instance.userData.wallet.onCurrencyOffsetChanged -= OnCurrencyOffsetChanged;
            }
        }
    }

    /// <summary>
    /// Used for both XP and level events, and it ignores the event value, rereading XP with offset.
    /// </summary>
    void OnAmountChanged(float amount)
    {
        Refresh(CdGameManager.Instance.userData.wallet.GetAmountWithOffset(CurrencyType.PlayerXp));
    }

    void OnCurrencyOffsetChanged(CurrencyType currencyType)
    {
        if (currencyType == CurrencyType.PlayerXp)
        {
            Refresh(CdGameManager.Instance.userData.wallet.GetAmountWithOffset(CurrencyType.PlayerXp));
        }
    }

    void Refresh(float currentXp)
    {
        int currentLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);
        float nextLevelRequiredXp = CdDatabaseDataProvider.Instance.PlayerProgression.GetExperienceRequired(currentLevel+1);

        float percentage;
        // A requirement of zero or less means no next level, which gives a full bar and "---"
        // text. Example: XP 250, previous levels 200, required 100 gives 0.5 and "50 / 100".
        if (nextLevelRequiredXp <= 0)
        {
            percentage = 1 - _offset;
        }
        else
        {
            percentage = ((currentXp - CdGameManager.Instance.requiredXpForPreviousLevels) / nextLevelRequiredXp) - _offset;
        }

        _progressBar.fillAmount = _offset + percentage;
        if (nextLevelRequiredXp > 0)
        {
            _progressText.text = ((currentXp - CdGameManager.Instance.requiredXpForPreviousLevels)).ToString() + " / " + nextLevelRequiredXp;
        }
        else
        {
            _progressText.text = ((currentXp - CdGameManager.Instance.requiredXpForPreviousLevels)).ToString() + " / ---";
        }
    }
}
}
