/*
 * Ascension dialog where the player can open a free crate now, or do a trick dick. A trick dick
 * spends either one owned common PuffPuff card or a fixed amount of currency. Initialize wires the
 * buttons and stores the scale, and must run before Show. Show picks the free and next crates from
 * the current goal index, fills in the costs, preselects a random card weighted by owned count,
 * and scales the dialog in. ModifyVisibility lets other code hide parts of the dialog or skip the
 * card confirmation. OnClosed resets every one of these to visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNix;
using QuestForBuds;
using System;
using System.Collections.Generic;

public class TrickDickDialog : DialogBase
{
  /// <summary>
  /// Values start at 1. OnClosed walks through all of them with Enum.GetValues, so a new member is
  /// reset on close as well.
  /// </summary>
  public enum InterfaceItem
  {
    Ascend_with_Silver_Panel = 1,
    Trick_Dick_with_Gems = 2,
		Confirmation_Popup = 3,
  }

  [Header("References")]
  [SerializeField] private Image _nextCrateImage = null;
  [SerializeField, Tooltip("Container that holds UI related to when a trick dick card has been selected")] private PlayerCardView _selectedCardView = null;
  [SerializeField] private Button _getCardButton = null;
  [SerializeField] private Button _trickDickWithCardButton = null;
  [SerializeField] private Button _trickDickWithCurrencyLrgButton = null;
  [SerializeField] private Button _trickDickWithCurrencySmlButton = null;
  [SerializeField] private Button _freeCrateButton = null;
  [SerializeField] private Image _freeCrateImage = null;
  [SerializeField] private TextMeshProUGUI _trickDickWithCurrencyLrgCost = null;
  [SerializeField] private TextMeshProUGUI _trickDickWithCurrencySmlCost = null;

  [Header("Crate Data")]
  [SerializeField] private CdCrateData _bronzeCrate = null;
  [SerializeField] private CdCrateData _silverCrate = null;
  [SerializeField] private CdCrateData _goldCrate = null;
  public CdCrateData BronzeCrate => _bronzeCrate;
  public CdCrateData SilverCrate => _silverCrate;
  public CdCrateData GoldCrate => _goldCrate;

  [Header("Cost Data")]
  [SerializeField] private CdCurrencyItem _trickDickCost = null;

  [Header("Settings")]
  [SerializeField] private float _dialogTransitionInTime = 1;
  [SerializeField] private EaseType _dialogTransitionInEaseType = EaseType.BackIn;
  [SerializeField] private Vector3 _dialogTransitionInStartingScale = Vector3.one;

  private CdCrateData _freeCrateData = null;
  private CdCrateData _nextCrateData = null;
  private CardData _selectedCardData = null;
  private Vector3 _originalScale;
  private Coroutine _transitionInCoroutine = null;
  private bool _isShown = false;
  /// <summary>
  /// When false, using a card skips the confirmation popup. Only the card path reads this flag.
  /// </summary>
  private bool _showConfirmationPopup = true;

  public bool isShowing => _isShown;


  public void Initialize()
  {
    _originalScale = transform.localScale;

    _getCardButton.onClick.AddListener(OnGetCardHandler);
    _freeCrateButton.onClick.AddListener(OnOpenCrateHandler);
    _trickDickWithCardButton.onClick.AddListener(OnTrickDickWithCardHandler);
    // Both currency buttons share one handler, so they charge the same cost.
    _trickDickWithCurrencyLrgButton.onClick.AddListener(OnTrickDickWithCurrencyHandler);
    _trickDickWithCurrencySmlButton.onClick.AddListener(OnTrickDickWithCurrencyHandler);
  }

  public void Show()
  {
    int ascensionStep = (int)EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
    CrateGoalData crateGoalData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(ascensionStep);
    // With no current goal index, the crate fields keep whatever was set on the previous Show. On
    // the very first Show they fall back to silver now and gold next, as every goal is reached.
    if (crateGoalData.currentGoalIndex.HasValue)
    {
      // Indexes 0 and 1 give a bronze free crate with silver next; any higher index gives silver
      // with gold next.
      if (crateGoalData.currentGoalIndex.Value <= 1)
      {
        _freeCrateData = _bronzeCrate;
        _nextCrateData = _silverCrate;
      }
      else
      {
        _freeCrateData = _silverCrate;
        _nextCrateData = _goldCrate;
      }
    }
    else if (_freeCrateData == null || _nextCrateData == null)
    {
      _freeCrateData = _silverCrate;
      _nextCrateData = _goldCrate;
    }
    _freeCrateImage.sprite = _freeCrateData.Icon;
    _nextCrateImage.sprite = _nextCrateData.Icon;

    // The previous selection is cleared before a new random pick is made.
    _selectedCardView.gameObject.SetActive(false);
    _selectedCardData = null;

    // Both labels show QuantityMin, the same amount the currency handler checks and deducts.
    _trickDickWithCurrencyLrgCost.text = _trickDickCost.QuantityMin.ToString();
    _trickDickWithCurrencySmlCost.text = _trickDickCost.QuantityMin.ToString();

    // A null result, meaning no eligible card, shows only the large currency button.
    HandleCardSelectedEvent(RandomlySelectTrickDickCard());

    gameObject.SetActive(true);
    transform.localScale = _dialogTransitionInStartingScale;
    _transitionInCoroutine = StartCoroutine(Auto.ScaleTo(
      transform,
      _originalScale,
      _dialogTransitionInTime,
      _dialogTransitionInEaseType));

    _isShown = true;
  }

  /// <summary>
  /// Candidates are PuffPuff cards that are unlocked, common, and owned at least once. Each is
  /// weighted by its owned count. Returns null when no card qualifies.
  /// </summary>
  private CardData RandomlySelectTrickDickCard()
  {
    List<CardData> allTrickDickCards = new List<CardData>();

    allTrickDickCards.AddRange(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.PuffPuff).Values.ConvertAll(x => x as CardData));
    
    allTrickDickCards.RemoveAll(x => EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetCardCount(x.name) < 1 
      || !EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(x.name).isUnlocked 
      || x.Rarety != Rarety.Common);

    int totalPoints = 0;

    for (int i = 0; i < allTrickDickCards.Count; i++)
    {
      totalPoints += EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetCardCount(allTrickDickCards[i].name);
    }

    // The integer Range excludes its upper bound, so for a total of 5 the value is 0 to 4.
    int randomValue = UnityEngine.Random.Range(0, totalPoints);

    totalPoints = 0;

    for (int i = 0; i < allTrickDickCards.Count; i++)
    {
      totalPoints += EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetCardCount(allTrickDickCards[i].name);

      // Example: counts 2 and 3 give cumulative totals 2 and 5. Values 0, 1 and 2 pick the first
      // card and values 3 and 4 pick the second, so the first card wins three times in five rather
      // than two.
      if (totalPoints >= randomValue)
      {
        return allTrickDickCards[i];
      }
    }

    return null;
  }

  public void OnGetCardHandler()
  {
    // Moves to the Quest screen, then waits for a later transition to come back.
    ScreenManager.Instance.ShowScreen(ScreenID.Quest, ScreenManager.ScreenTransitionType.None);
    ScreenManager.Instance.onScreenTransitionFinished += HandleScreenTransitionFinishedEvent;
  }

  /// <summary>
  /// The handler stays attached through other transitions and is removed only when the Plants
  /// screen is reached. A new random card is drawn there only if no card was selected in the
  /// meantime.
  /// </summary>
  void HandleScreenTransitionFinishedEvent(ScreenID previousScreenID, ScreenID currentScreenID)
  {
    if (currentScreenID == ScreenID.Plants)
    {
      ScreenManager.Instance.onScreenTransitionFinished -= HandleScreenTransitionFinishedEvent;
      if (_selectedCardData == null)
      {
        HandleCardSelectedEvent(RandomlySelectTrickDickCard());
      }
    }
  }

  /// <summary>
  /// With a card, shows the card view, the card button and the small currency button. Without one,
  /// shows only the large currency button.
  /// </summary>
  public void HandleCardSelectedEvent(CardData card)
  {
    _selectedCardData = card;

    if (_selectedCardData != null)
    {
      CardData cardData = _selectedCardData;
      UserCardRecord playerCardRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);

      _selectedCardView.SetData(_selectedCardData, playerCardRecord);
      _selectedCardView.gameObject.SetActive(true);

      _trickDickWithCardButton.gameObject.SetActive(true);
      _trickDickWithCurrencyLrgButton.gameObject.SetActive(false);
      _trickDickWithCurrencySmlButton.gameObject.SetActive(true);
    }
    else
    {
      _selectedCardView.gameObject.SetActive(false);

      _trickDickWithCardButton.gameObject.SetActive(false);
      _trickDickWithCurrencyLrgButton.gameObject.SetActive(true);
      _trickDickWithCurrencySmlButton.gameObject.SetActive(false);
    }
  }

  private void OnOpenCrateHandler()
  {
    // The confirm action closes this dialog first, then opens the free crate chosen in Show.
    string confirmationMessage = "Cut your plants & open a " +
      _freeCrateData.name + " now?";
    
    BasicDialog confirmationPopup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
    confirmationPopup.Initialize("Are you sure?", confirmationMessage, null, () =>
    {
      Close();
      CrateManager.instance.StartOpenCrate(_freeCrateData, "ascend", true, false);
    }, okBtnSfx: "ButtonTapped", cancelBtnSfx: "CloseButton");
  }

  private void OnTrickDickWithCardHandler()
  {
    if (_selectedCardData != null)
    {
      if(_showConfirmationPopup)
      {
        BasicDialog confirmationPopup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
        confirmationPopup.Initialize("Trick Dick?", "Are you sure you want to use " + _selectedCardData.name + "?", null, PerformTrickDickUsingCard, okBtnSfx: "ButtonTapped", cancelBtnSfx: "CloseButton");
      }
      else
      {
        PerformTrickDickUsingCard();
      }
    }
  }

  /// <summary>
  /// Removes one copy of the card along with its event info, marks the trick dick, and then closes.
  /// </summary>
  private void PerformTrickDickUsingCard()
  {
    SoltaVex.Services.Mentor.MentorInfo mInfo = new SoltaVex.Services.Mentor.MentorInfo();
    mInfo.currencyName = "cards";
    mInfo.amount = -1;
    mInfo.source = "trickDick";
    mInfo.itemType = EnumHelper.GetCardTypeFromCardData(_selectedCardData).ToString();
    mInfo.itemName = _selectedCardData.name;
    EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.AddCardCount(_selectedCardData.name, -1, mInfo);

    EtSingletonComponent<CdGameManager>.Instance.userData.TrickDick();

    Close();
  }

  private void OnTrickDickWithCurrencyHandler()
  {
    // The balance is checked only before the popup opens; when it is too low, nothing happens and
    // no popup appears.
    if(EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(_trickDickCost.CurrencyType) >= _trickDickCost.QuantityMin)
    {
      BasicDialog confirmationPopup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
      confirmationPopup.Initialize("Trick Dick?", "Are you sure you want to spend " + _trickDickCost.QuantityMin + " " + _trickDickCost.Name + "s?",  null, () =>
      {
        SoltaVex.Services.Mentor.MentorInfo mInfo = new SoltaVex.Services.Mentor.MentorInfo();
        mInfo.currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(_trickDickCost.CurrencyType);
        mInfo.amount = -_trickDickCost.QuantityMin;
        mInfo.source = "trickDick";
        mInfo.itemName = "trickDick";
        EtSingletonComponent<CdGameManager>.Instance.userData.wallet.AddAmount(_trickDickCost.CurrencyType, -_trickDickCost.QuantityMin, mInfo);

        EtSingletonComponent<CdGameManager>.Instance.userData.TrickDick();

        Close();
      }, okBtnSfx: "ButtonTapped", cancelBtnSfx: "CloseButton");
    }
  }

  protected override void OnClosed(DialogBase dialog)
  {
    base.OnClosed(dialog);
    _isShown = false;

    if (_transitionInCoroutine != null)
    {
      StopCoroutine(_transitionInCoroutine);
      _transitionInCoroutine = null;
    }

    // Restores every part and turns the card confirmation back on, so settings from
    // ModifyVisibility do not carry over to the next Show.
    foreach(InterfaceItem item in Enum.GetValues(typeof(InterfaceItem)))
    {
      ModifyVisibility(item, true);
    }

    gameObject.SetActive(false);
  }

  /// <summary>
  /// Other code calls this at any time. Setting Trick_Dick_with_Gems changes both currency buttons
  /// together, which overrides the one-of-two choice made by HandleCardSelectedEvent.
  /// </summary>
  public void ModifyVisibility(InterfaceItem part, bool visibility)
  {
    switch (part)
    {
      case InterfaceItem.Ascend_with_Silver_Panel:
        // The panel hidden here is the free crate button's parent, so moving that button in the
        // hierarchy changes what gets hidden.
        Transform silverPanel = _freeCrateButton.gameObject.transform.parent;
        silverPanel.gameObject.SetActive(visibility);
        break;
      case InterfaceItem.Trick_Dick_with_Gems:
        _trickDickWithCurrencyLrgButton.gameObject.SetActive(visibility);
        _trickDickWithCurrencySmlButton.gameObject.SetActive(visibility);
        break;
      case InterfaceItem.Confirmation_Popup:
        _showConfirmationPopup = visibility;
        break;
    }
  }
}
