/*
 * Ascension dialog with three choices: open the silver crate for free, go for gold, or pay premium
 * currency to open the gold crate now. Going for gold marks a trick dick in user data and closes
 * the dialog. Initialize must run before Show: it stores the scale that Show animates back to,
 * wires the buttons, fills the crate labels and works out the discounted gold cost. That cost is
 * used by both the gem button and its confirmation. Each crate choice goes through a confirmation
 * popup whose OK action closes this dialog before starting the crate opening.
 */
using UnityEngine;
using ElriNix;
using UnityEngine.UI;
using TMPro;

public class SilverCrateDialog : DialogBase
{
  [Header("Buttons References")]
  [SerializeField] private Button _openSilverButton = null;
  [SerializeField] private Button _goForGoldButton = null;
  [SerializeField] private Button _getGoldNowButton = null;

  [Header("Crate Data")]
  [SerializeField] private QuestForBuds.CdCrateData _silverCrate = null;
  [SerializeField] private QuestForBuds.CdCrateData _goldCrate = null;

  [Header("UI References")]
  [SerializeField] protected TextMeshProUGUI _silverGuanoAmountRange = null;
  [SerializeField] protected TextMeshProUGUI _silverCardsAmountRange = null;
  [SerializeField] protected GameObject _silverMinEpicAmountObject = null;
  [SerializeField] protected TextMeshProUGUI _silverMinEpicAmount = null;
  [SerializeField] protected TextMeshProUGUI _silverMinRareAmount = null;
  [SerializeField] protected TextMeshProUGUI _goldGuanoAmountRange = null;
  [SerializeField] protected TextMeshProUGUI _goldCardsAmountRange = null;
  [SerializeField] protected GameObject _goldMinEpicAmountObject = null;
  [SerializeField] protected TextMeshProUGUI _goldMinEpicAmount = null;
  [SerializeField] protected TextMeshProUGUI _goldMinRareAmount = null;
  [SerializeField] protected TextMeshProUGUI _goldCost = null;

  public QuestForBuds.CdCrateData SilverCrate => _silverCrate;
  public QuestForBuds.CdCrateData GoldCrate => _goldCrate;

  [Header("Settings")]
  [SerializeField] private float _dialogTransitionInTime = 1;
  [SerializeField] private EaseType _dialogTransitionInEaseType = EaseType.BackIn;
  [SerializeField] private Vector3 _dialogTransitionInStartingScale = Vector3.one;

  private Vector3 _originalScale;
  private Coroutine _transitionInCoroutine = null;
  private float _goldCrateCost = 0;
  public void Initialize()
  {
    // Show scales back toward this value, so it has to be stored before the first Show.
    _originalScale = transform.localScale;

    // AddListener adds again on every call, so running Initialize twice would make each click fire
    // its handler twice.
    if (_openSilverButton != null)
    {
      _openSilverButton.onClick.AddListener(HandleOpenSilverNowClicked);
    }
    if (_goForGoldButton != null)
    {
      _goForGoldButton.onClick.AddListener(HandleGoForGoldClicked);
    }
    if (_getGoldNowButton != null)
    {
      _getGoldNowButton.onClick.AddListener(HandleGetGoldNowClicked);
    }
    if (_silverCrate != null)
    {
      QuestForBuds.CdCrateData.CrateContentDescription cd = _silverCrate.GetCrateContentDescription();
      _silverGuanoAmountRange.text = cd.guanoAmount;
      _silverCardsAmountRange.text = cd.cardsAmount;
      _silverMinEpicAmount.text = cd.minEpic;
      _silverMinRareAmount.text = cd.minRare;

      // The epic line is hidden only when the minimum epic text is exactly "x0"; any other text
      // leaves it shown.
      if (cd.minEpic != "x0")
      {
        _silverMinEpicAmountObject.SetActive(true);
      }
      else
      {
        _silverMinEpicAmountObject.SetActive(false);
      }
    }
    // The ascension level wallet amount is truncated to an int before the goal lookup.
    int ascensionStep = (int)EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.wallet.GetAmount(QuestForBuds.CurrencyType.AscensionLevel);
    QuestForBuds.CrateGoalData crateGoalData = EtSingletonComponent<QuestForBuds.CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(ascensionStep);
    // This is a multiplier on the gold crate's ascension cost, not an amount to subtract.
    float ascensionDiscount = crateGoalData.GetAscensionCrateMultiplicativeDiscount();
    if (_goldCrate != null)
    {
      // Rounded up to a whole number. Example: cost 100 with multiplier 0.853 gives 85.3, which
      // becomes 86.
      _goldCrateCost = Mathf.CeilToInt(_goldCrate.AscensionCost * ascensionDiscount);
      QuestForBuds.CdCrateData.CrateContentDescription cd = _goldCrate.GetCrateContentDescription();
      _goldGuanoAmountRange.text = cd.guanoAmount;
      _goldCardsAmountRange.text = cd.cardsAmount;
      _goldMinEpicAmount.text = cd.minEpic;
      _goldMinRareAmount.text = cd.minRare;
      
      _goldCost.text = _goldCrateCost.ToString();

      if (cd.minEpic != "x0")
      {
        _goldMinEpicAmountObject.SetActive(true);
      }
      else
      {
        _goldMinEpicAmountObject.SetActive(false);
      }
    }

    // The button's state is set only here, so a later change to the premium balance does not show
    // until Initialize runs again.
    if (_getGoldNowButton != null && _goldCrate != null)
    {
      float premiumCurrency = EtSingletonComponent<QuestForBuds.CdGameManager>.instance.userData.wallet.GetAmount(QuestForBuds.CurrencyType.Premium);
      _getGoldNowButton.interactable = (premiumCurrency >= _goldCrateCost);
    }
  }

  public void Show()
  {
    gameObject.SetActive(true);
    EtSingletonComponent<AudioManager>.instance.PlaySound("AscensionScreens");

    // Resetting the scale first makes every Show start the tween from the same size.
    transform.localScale = _dialogTransitionInStartingScale;
    // The handle is kept so that OnClosed can stop a tween that is still running.
    _transitionInCoroutine = StartCoroutine(Auto.ScaleTo(
      transform, 
      _originalScale, 
      _dialogTransitionInTime,
      _dialogTransitionInEaseType));
  }

  private void HandleOpenSilverNowClicked()
  {
    string confirmationMessage = "Would you like to open the " + 
      _silverCrate.name + " now?";
    
    BasicDialog confirmationPopup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
    confirmationPopup.Initialize("Confirmation", confirmationMessage, null, () =>
    {
      // Closing comes before the crate opening starts.
      Close();
      QuestForBuds.CrateManager.instance.StartOpenCrate(_silverCrate, "ascend", true, false);
    }, okBtnSfx: "AscensionCrates", cancelBtnSfx: "CloseButton");
    // Plays as soon as the popup opens, whether the player confirms or cancels.
    EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
  }

  private void HandleGoForGoldClicked() 
  {
    // Nothing is spent on this path; only the user data is changed.
    EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.TrickDick();
    Close();
  }

  private void HandleGetGoldNowClicked()
  {
    string confirmationMessage = "Would you like to open the " +
        _goldCrate.name + " now for " + _goldCrateCost.ToString() + " gems?";
    
    BasicDialog confirmationPopup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
    confirmationPopup.Initialize("Confirmation", confirmationMessage, null, () =>
    {
      string source = "ascend_" + _goldCrate.name;
      SoltaVex.Services.Mentor.MentorInfo mInfo = new SoltaVex.Services.Mentor.MentorInfo();
      mInfo.currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(QuestForBuds.CurrencyType.Premium);
      // The negative amount deducts the cost, and the same figure goes into the event info.
      mInfo.amount = -_goldCrateCost;
      mInfo.source = source;
      mInfo.subSource = "ascend";
      mInfo.itemName = _goldCrate.name;
      // The balance is not checked again here. Whether the player can afford it is gated only by
      // the interactable state set in Initialize.
      EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.UpdateCurrencyAmount(QuestForBuds.CurrencyType.Premium, -_goldCrateCost, mInfo);

      Close();
      QuestForBuds.CrateManager.instance.StartOpenCrate(_goldCrate, "ascend", true, false);
    }, okBtnSfx: "AscensionCrates", cancelBtnSfx: "CloseButton");
    EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
  }

  protected override void OnClosed(DialogBase dialog)
  {
    base.OnClosed(dialog);

    // Stops a tween that is still scaling, so it does not keep running on the hidden object.
    if (_transitionInCoroutine != null)
    {
      StopCoroutine(_transitionInCoroutine);
      _transitionInCoroutine = null;
    }
    gameObject.SetActive(false);
    EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
  }
}
