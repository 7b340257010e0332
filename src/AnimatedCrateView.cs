/*
 * Plays the reveal of one crate reward at a time, card or currency, by driving the crate Animator
 * and reacting to its state callbacks. A caller first gives the crate and the starting balances,
 * then a card or currency reward, which fires a trigger. The Animator's AnimatorStateCallback
 * behaviours then call HandleOnEnter and HandleOnUpdate, which toggle sparkles, rays, card-type
 * and new-card layers and schedule timed steps. Entering "Crate Opened" schedules
 * TriggerRewardGoToTarget, which schedules ForceOpen as a fallback, and entering "Card Saved"
 * schedules GetNextReward, which asks the crate screen for the next reward. cardData being
 * non-null is what marks a card reward in every branch. Initialize should run once, and
 * SetupAnimationScriptReferences (called by OpenCrate) must run before the callbacks can reach
 * this view.
 */
using ElriNix;
using SoltaVex.Services.Time;
using QuestForBuds;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements IAnimatorStateCallback so the AnimatorStateCallback behaviours on _crateAnimator can
/// forward state enter, update and exit events here.
/// </summary>
public class AnimatedCrateView : MonoBehaviour, IAnimatorStateCallback
{
	#region Serialized References

	// ==================== Shared References ====================

	[Header("Shared References")]
	[SerializeField]
	protected Animator _crateAnimator = null;

	[SerializeField]
	protected Image _crateImage = null;

	[SerializeField]
	protected AnimatedCrateImages _crateImageSettings = null;

	[SerializeField]
	protected SparkleUI _sparkleController1 = null;

	[SerializeField]
	protected SparkleUI _sparkleController2 = null;

	[SerializeField]
	protected SparkleUI _sparkleController3 = null;

	[SerializeField]
	protected FadeUI _infoFadeController = null;

	// ==================== Card References ====================

	[Header("Card References")]
	[SerializeField]
	protected Animator _cardShineAnimator = null;

	[SerializeField]
	protected CardView _cardView = null;

	[SerializeField]
	protected GameObject _cardInfoPanel = null;

	[SerializeField]
	protected RectTransform _cardRectTransform = null;

	[SerializeField]
	protected Animator _progressionAnimator = null;

	// ==================== Currency References ====================

	[Header("Currency References")]
	[SerializeField]
	protected GameObject _currencyInfoPanel = null;

	[SerializeField]
	protected RectTransform _currencyIconsPanel = null;

	[SerializeField]
	protected GameObject _currencyGroup1 = null;

	[SerializeField]
	protected GameObject _currencyGroup2 = null;

	[SerializeField]
	protected GameObject _currencyGroup3 = null;

	[SerializeField]
	protected List<Image> _currencyIcons = null;

	// ==================== Reward Target References ====================

	[Header("Reward Target References")]
	[SerializeField]
	protected GameObject _gameCurrencyTarget = null;

	[SerializeField]
	protected GrowUI _gameCurrencyGrow = null;

	[SerializeField]
	protected FadeUI _gameCurrencyFade = null;


	[SerializeField]
	protected GameObject _premiumCurrencyTarget = null;

	[SerializeField]
	protected GrowUI _premiumCurrencyGrow = null;

	[SerializeField]
	protected FadeUI _premiumCurrencyFade = null;


	[SerializeField]
	protected GameObject _softCurrencyTarget = null;

	[SerializeField]
	protected GrowUI _softCurrencyGrow = null;

	[SerializeField]
	protected FadeUI _softCurrencyFade = null;

	[SerializeField]
	protected GameObject _strainTarget = null;

	[SerializeField]
	protected GrowUI _strainGrow = null;

	[SerializeField]
	protected FadeUI _strainFade = null;

	
	[SerializeField]
	protected GameObject _hydroTarget = null;

	[SerializeField]
	protected GrowUI _hydroGrow = null;

	[SerializeField]
	protected FadeUI _hydroFade = null;


	[SerializeField]
	protected GameObject _puffpuffTarget = null;

	[SerializeField]
	protected GrowUI _puffpuffGrow = null;

	[SerializeField]
	protected FadeUI _puffpuffFade = null;


	[SerializeField]
	protected GameObject _trimmerTarget = null;

	[SerializeField]
	protected GrowUI _trimmerGrow = null;

	[SerializeField]
	protected FadeUI _trimmerFade = null;


	[SerializeField]
	protected RollNumbersUI _gameCurrencyText = null;

	[SerializeField]
	protected RollNumbersUI _premiumCurrencyText = null;

	[SerializeField]
	protected RollNumbersUI _softCurrencyText = null;

	// ==================== Reward To Target Settings ====================

	[Header("Reward To Target Settings")]
	[SerializeField]
	protected AnimationCurve _xMovementCurve = null;

	[SerializeField]
	protected AnimationCurve _yMovementCurve = null;

	#endregion

	//---------------------------------------------------------------

	#region Protected Fields

	// ==================== Rewards Values ====================

	protected RectTransform[] _rewardItems = null;

	protected Vector3[] _originalRewardItemPositions = null;

	/// <summary>
	/// Last balance shown by the game-currency roll text; it is the start value of the next roll
	/// and is replaced by the wallet amount after each roll.
	/// </summary>
	protected float _currentGameCurrency = 0f;

	protected float _currentPremiumCurrency = 0f;

	protected float _currentSoftCurrency = 0f;

	/// <summary>
	/// Set at the end of every HandleOnEnter and cleared by the next HandleOnUpdate, so the
	/// update-time setup runs only once per entered state.
	/// </summary>
	protected bool _firstStateUpdate = false;

	#endregion

	#region Serialized References - General

	// ==================== General Settings ====================

	[Header("General Settings")]
	[SerializeField]
	protected float _moveRewardToTargetDelay = 1f;

	/// <summary>
	/// Seconds between entering "Card Saved" and the automatic GetNextReward call.
	/// </summary>
	[SerializeField]
	protected float _openNextCrateDelay = 1f;

	/// <summary>
	/// Seconds after TriggerRewardGoToTarget before the fallback ForceOpen is scheduled, so the
	/// target fade-in completes even if no input arrives.
	/// </summary>
	[SerializeField]
	protected float _rewardToTargetDuration = 1f;

	/// <summary>
	/// Pending fallback ForceOpen request; ForceOpen cancels it first so the timer cannot re-enter
	/// it.
	/// </summary>
	private Timer _toTargetTimerRequest = null;
	/// <summary>
	/// One request shared by two schedules, TriggerRewardGoToTarget from "Crate Opened" and
	/// GetNextReward from "Card Saved"; amending instead of creating keeps at most one pending.
	/// </summary>
	private Timer _animationExitTimerRequest = null;

	/// <summary>
	/// Resting positions of the card and currency rects, captured in Awake and restored by
	/// ForceOpen after the go-to-target animation has moved them.
	/// </summary>
	private Vector3 _initialCardLocation = Vector3.zero;
	private Vector3 _initialCurrencyLocation = Vector3.zero;

	#endregion

	//---------------------------------------------------------------

	#region MonoBehaviour Callbacks - General

	private void Awake()
	{
		// Taken in Awake, before any animation runs, so these are the unmoved layout positions;
		// both rect references must be assigned in the inspector.
		_initialCardLocation = _cardRectTransform.localPosition;
		_initialCurrencyLocation = _currencyIconsPanel.localPosition;
	}

	#endregion

	//---------------------------------------------------------------

	#region Public Properties

	public bool isOpening
	{
		// Read straight from the Animator's "Opening" bool; nothing in this class writes it, so it
		// reflects whatever the controller holds.
		get { return _crateAnimator.GetBool("Opening"); }
	}

	public bool isRewardGoingToTarget
	{
		// Also a controller-owned bool; ForceOpen reads it to decide between snapping to the
		// target and snapping to the idle reveal.
		get { return _crateAnimator.GetBool("RewardGoingToTarget"); }
	}

	public CdCrateData crateData
	{
		get;
		private set;
	}

	public CardData cardData
	{
		get;
		private set;
	}

	public UserCardRecord cardLevelData
	{
		get;
		private set;
	}

	public CurrencyType currencyType
	{
		get;
		private set;
	}
		 
	public int currencyAmount
	{
		get;
		private set;
	}

	public bool isWaitingForInput
	{
		get;
		private set;
	}

	public bool isIgnoreInput
	{
		get;
		private set;
	}

	#endregion

	//---------------------------------------------------------------

	#region Public Methods - General

	public void Initialize()
	{
		// Card targets fade out when their grow finishes; each call adds the listeners again, so a
		// second call would fire FadeOut twice per event.
		_strainGrow.OnDone.AddListener(_strainFade.FadeOut);
		_hydroGrow.OnDone.AddListener(_hydroFade.FadeOut);
		_puffpuffGrow.OnDone.AddListener(_puffpuffFade.FadeOut);
		_trimmerGrow.OnDone.AddListener(_trimmerFade.FadeOut);

		// Currency targets fade out when the number roll finishes rather than when the grow
		// finishes, so the final amount stays visible until rolled.
		_gameCurrencyText.OnDone.AddListener(_gameCurrencyFade.FadeOut);
		_premiumCurrencyText.OnDone.AddListener(_premiumCurrencyFade.FadeOut);
		_softCurrencyText.OnDone.AddListener(_softCurrencyFade.FadeOut);
	}

	public void SetCrateData( CdCrateData crateData, int initialCash, int initialGem, int initialGuano)
	{
		this.crateData = crateData;

		// These balances must be the pre-reward amounts, since ForceOpen rolls from them up to the
		// wallet's current value.
		_currentGameCurrency = initialCash;
		_currentPremiumCurrency = initialGem;
		_currentSoftCurrency = initialGuano;

		// Shows the starting balances straight away; the later RollNumbers calls animate from
		// these values.
		_gameCurrencyText.SetText(FormattingUtilities.GetFormattedNumber(_currentGameCurrency, true).ToString(), false);
		_premiumCurrencyText.SetText(FormattingUtilities.GetFormattedNumber(_currentPremiumCurrency, true).ToString(), false);
		_softCurrencyText.SetText(FormattingUtilities.GetFormattedNumber(_currentSoftCurrency, true).ToString(), false);

		// Important to not animate the fade transition since the object is not disabled and will cause flashes.
		_gameCurrencyFade.FadeOut(false);
		_premiumCurrencyFade.FadeOut(false);
		_softCurrencyFade.FadeOut(false);
		_strainFade.FadeOut(false);
		_hydroFade.FadeOut(false);
		_puffpuffFade.FadeOut(false);
		_trimmerFade.FadeOut(false);
	}

	public void SetCurrencyData( CurrencyType currencyType, int amount )
	{
		// Clearing cardData is what routes ForceOpen, TriggerRewardGoToTarget and the state
		// callbacks into their currency branches.
		this.currencyType = currencyType;
		this.currencyAmount = amount;
		this.cardData = null;

		// Update Image
		Sprite imageToUse = CdDatabaseDataProvider.Instance.CurrenciesData.Icons[(int)this.currencyType];

		// Every icon gets the same sprite, picked by using the enum's integer value as an index
		// into the currency icon table.
		foreach (Image currencyIcon in _currencyIcons)
		{
			currencyIcon.sprite = imageToUse;
		}

		_cardRectTransform.gameObject.SetActive(false);
		_cardInfoPanel.SetActive(false);

		_currencyIconsPanel.gameObject.SetActive(true);
		_currencyInfoPanel.SetActive(true);

		// Group and sparkle choice by amount: 1 picks group 1, 2 picks group 2, and any other
		// value, such as 0, negative or 5, falls to group 3; HandleOnUpdate uses the same split
		// for sparkles.
		if (this.currencyAmount == 1)
		{
			_currencyGroup1.SetActive(true);
			_currencyGroup2.SetActive(false);
			_currencyGroup3.SetActive(false);
		}
		else if (this.currencyAmount == 2)
		{
			_currencyGroup1.SetActive(false);
			_currencyGroup2.SetActive(true);
			_currencyGroup3.SetActive(false);
		}
		else
		{
			_currencyGroup1.SetActive(false);
			_currencyGroup2.SetActive(false);
			_currencyGroup3.SetActive(true);
		}
		
		// The Animator is re-enabled before the trigger because a disabled Animator does not
		// evaluate transitions.
		_crateAnimator.enabled = true;
		_crateAnimator.SetTrigger("RewardCurrency");
	}

	public void SetCardData(CardData cardData, UserCardRecord cardLevelData)
	{
		this.cardData = cardData;
		this.cardLevelData = cardLevelData;
		// currencyType is left stale, which is harmless because every branch tests cardData before
		// currencyType.
		this.currencyAmount = 0;

		_cardRectTransform.gameObject.SetActive(true);
		_cardInfoPanel.SetActive(false);

		// The card visual is filled before the "RewardCard" trigger, so it is ready when the
		// reveal state is entered.
		_cardView.SetData(this.cardData, cardLevelData);

		_currencyIconsPanel.gameObject.SetActive(false);
		_currencyInfoPanel.SetActive(false);
		
		_crateAnimator.enabled = true;
		_crateAnimator.SetTrigger("RewardCard");
	}

	public void StartCrateOpened()
	{
		// Each Start* and GetNextImage method asks the image settings for a sprite for this crate;
		// a null result keeps the current sprite instead of blanking the image.
		Sprite imageToUse = _crateImageSettings.StartCrateOpened(crateData);
		if (imageToUse != null)
		{
			_crateImage.sprite = imageToUse;
		}
	}

	public void StartCrateClosed()
	{
		Sprite imageToUse = _crateImageSettings.StartCrateClosed(crateData);
		if (imageToUse != null)
		{
			_crateImage.sprite = imageToUse;
		}
	}

	public void StartCrateFirstOpen()
	{
		Sprite imageToUse = _crateImageSettings.StartCrateFirstOpen(crateData);
		if (imageToUse != null)
		{
			_crateImage.sprite = imageToUse;
		}
	}

	public void StartCrateAdditionalOpen()
	{
		Sprite imageToUse = _crateImageSettings.StartCrateAdditionalOpen(crateData);
		if (imageToUse != null)
		{
			_crateImage.sprite = imageToUse;
		}
	}

	public void GetNextImage()
	{
		Sprite imageToUse = _crateImageSettings.GetNextSprite();
		if (imageToUse != null)
		{
			_crateImage.sprite = imageToUse;
		}
	}

	public void OpenCrate()
	{
		// Callback references are set before the "Open" trigger so the first state entered on
		// opening already reports to this view.
		_crateAnimator.enabled = true;
		SetupAnimationScriptReferences();
		_crateAnimator.SetTrigger("Open");

		_infoFadeController.FadeIn();
	}

	public void SetWaitingForInput(bool waiting)
	{
		this.isWaitingForInput = waiting;
	}

	public void SetIgnoreInput(bool ignore)
	{
		this.isIgnoreInput = ignore;
	}

	/// <summary>
	/// Used both from input and as the timer fallback; it cancels the pending fallback first so a
	/// later timer cannot call it again.
	/// </summary>
	public void ForceOpen()
	{
		if (_toTargetTimerRequest != null)
		{
			TimeService.instance.CancelTrigger(ref _toTargetTimerRequest);
		}

		_crateAnimator.enabled = true;
		// The "ForceOpen" trigger is set before the bool is read, but isRewardGoingToTarget reads
		// the controller's bool parameter, not this trigger.
		_crateAnimator.SetTrigger("ForceOpen");

		if (isRewardGoingToTarget)
		{
			// Reset the moved rect transforms
			_cardRectTransform.localPosition = _initialCardLocation;
			_currencyIconsPanel.localPosition = _initialCurrencyLocation;

			StopCardType();
			StopRays();
			StopNewCard();

			if (cardData != null)
			{
				_cardInfoPanel.SetActive(true);

				// Card subtype picks the target in a fixed order: StrainData to strain, HydroData
				// to hydro, CarData to puffpuff, PlantManagerData to trimmer; any other card shows
				// no target.
				if (cardData as StrainData != null)
				{
					_strainFade.FadeIn();
					_strainGrow.Play();
				}
				else if (cardData as HydroData != null)
				{
					_hydroFade.FadeIn();
					_hydroGrow.Play();
				}
				else if (cardData as CarData != null)
				{
					_puffpuffFade.FadeIn();
					_puffpuffGrow.Play();
				}
				else if (cardData as PlantManagerData != null)
				{
					_trimmerFade.FadeIn();
					_trimmerGrow.Play();
				}
			}
			else if (currencyType == CurrencyType.Game)
			{
				_gameCurrencyFade.FadeIn();
				_gameCurrencyGrow.Play();

				// Rolls from the cached balance to the wallet amount, then caches that amount; for
				// example a cache of 100 and wallet of 150 rolls 100 to 150, and the next reward
				// starts at 150.
				_gameCurrencyText.RollNumbers(_currentGameCurrency, CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game), false, false);
				_currentGameCurrency = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
			}
			else if (currencyType == CurrencyType.Premium)
			{
				_premiumCurrencyFade.FadeIn();
				_premiumCurrencyGrow.Play();

				_premiumCurrencyText.RollNumbers(_currentPremiumCurrency, CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Premium), false, false);
				_currentPremiumCurrency = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Premium);
			}
			else if (currencyType == CurrencyType.Soft)
			{
				_softCurrencyFade.FadeIn();
				_softCurrencyGrow.Play();

				_softCurrencyText.RollNumbers(_currentSoftCurrency, CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Soft), false, false);
				_currentSoftCurrency = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Soft);
			}
			else if (currencyType == CurrencyType.Ascension)
			{
				// Ascension items use the puffpuff target.
				_puffpuffFade.FadeIn();
				_puffpuffGrow.Play();
			}
			else
			{
				// A currency type without a target skips straight to the next reward.
				_crateAnimator.SetTrigger("GoToNextReward");
			}
		}
		else
		{
			if (cardData != null)
			{
				_cardInfoPanel.SetActive(true);

				// Setup the rays to idle
				PlayCardTypeIdle(cardData.Rarety);

				PlayRaysIdle(cardData.Rarety.ToString());

				// The new-card badge shows only while CrateManager still lists the card as
				// recently unlocked; "Card Saved" consumes that entry.
				if (CrateManager.Instance.IsCardRecentlyUnlocked(cardData.name))
				{
					PlayNewCardIdle();
				}
				else
				{
					StopNewCard();
				}
			}
			else
			{
				// Setup the currency rays to idle
				PlayRaysIdle("Currency");
			}
		}
	}

	/// <summary>
	/// Normally called by the timer scheduled on entering "Crate Opened"; cancelling that timer
	/// stops a second call when input arrives first.
	/// </summary>
	public void TriggerRewardGoToTarget()
	{
		if (_animationExitTimerRequest != null)
		{
			TimeService.instance.CancelTrigger(ref _animationExitTimerRequest);
		}

		StopCardType();
		StopRays();
		StopNewCard();

		bool fadeNeeded = false;

		if (cardData != null)
		{
			if (cardData as StrainData != null)
			{
				_crateAnimator.SetTrigger("GoToStrain");
				// Hiding instantly before FadeIn makes the fade always start from invisible, even
				// when the target was still showing from the previous reward.
				_strainFade.FadeOut(false);
				_strainFade.FadeIn();
				fadeNeeded = true;
			}
			else if (cardData as HydroData != null)
			{
				_crateAnimator.SetTrigger("GoToHydro");
				_hydroFade.FadeOut(false);
				_hydroFade.FadeIn();
				fadeNeeded = true;
			}
			else if (cardData as CarData != null)
			{
				_crateAnimator.SetTrigger("GoToPuffpuff");
				_puffpuffFade.FadeOut(false);
				_puffpuffFade.FadeIn();
				fadeNeeded = true;
			}
			else if (cardData as PlantManagerData != null)
			{
				_crateAnimator.SetTrigger("GoToTrimmer");
				_trimmerFade.FadeOut(false);
				_trimmerFade.FadeIn();
				fadeNeeded = true;
			}
			else
			{
				_crateAnimator.SetTrigger("GoToNextReward");
			}
		}
		else if (currencyType == CurrencyType.Game)
		{
			_crateAnimator.SetTrigger("GoToGame");
			_gameCurrencyFade.FadeOut(false);
			_gameCurrencyFade.FadeIn();
			fadeNeeded = true;
		}
		else if (currencyType == CurrencyType.Premium)
		{
			_crateAnimator.SetTrigger("GoToPremium");
			_premiumCurrencyFade.FadeOut(false);
			_premiumCurrencyFade.FadeIn();
			fadeNeeded = true;
		}
		else if (currencyType == CurrencyType.Soft)
		{
			_crateAnimator.SetTrigger("GoToSoft");
			_softCurrencyFade.FadeOut(false);
			_softCurrencyFade.FadeIn();
			fadeNeeded = true;
		}
		else if (currencyType == CurrencyType.Ascension)
		{
			// Ascension items use the puffpuff target.
			_crateAnimator.SetTrigger("GoToPuffpuff");
			_puffpuffFade.FadeOut(false);
			_puffpuffFade.FadeIn(true);
			fadeNeeded = true;
		}
		else
		{
			_crateAnimator.SetTrigger("GoToNextReward");
		}

		// fadeNeeded stays false only in the GoToNextReward cases, which schedule no fallback
		// because no target is animated.
		if (fadeNeeded)
		{
			// Ensure that the fade will occur, even if it wasn't animating at the time.
			DateTime now = DateTime.Now;
			DateTime requestTime = now.AddSeconds(_rewardToTargetDuration);

			// The timer runs from now to now plus _rewardToTargetDuration, for example one second
			// with the default 1, and calls ForceOpen; an existing request is amended instead of a
			// second one being created.
			if (_toTargetTimerRequest == null)
			{
				_toTargetTimerRequest = TimeService.instance.CreateTrigger(now, requestTime, ForceOpen, false);
			}
			else
			{
				TimeService.instance.AmendTrigger(_toTargetTimerRequest, now, requestTime, ForceOpen, false, true);
			}
		}

		// Depends on the registered crate screen being a CrateOpeningScreen, because the as cast
		// yields null otherwise and the next call would throw.
		CrateOpeningScreen crateScreen = ScreenManager.instance.crateOpeningScreen as CrateOpeningScreen;
		crateScreen.HandleRewardGoingToTarget();
	}

	public void SetupAnimationScriptReferences()
	{
		// Set the callback to draw after the callback scripts have spawned and since these objects are enabled / disabled during gameplay.
		AnimatorStateCallback[] scripts = _crateAnimator.GetBehaviours<AnimatorStateCallback>();
		foreach (AnimatorStateCallback script in scripts)
		{
			script.callbackScript = this;
		}
	}

	/// <summary>
	/// Normally called by the timer scheduled on entering "Card Saved"; cancelling first keeps a
	/// manual call and the timer from both requesting a reward.
	/// </summary>
	public void GetNextReward()
	{
		if (_animationExitTimerRequest != null)
		{
			TimeService.instance.CancelTrigger(ref _animationExitTimerRequest);
		}

		// Input stays ignored until a later state entry, such as "Crate Opened" or an opening
		// state, clears the flag.
		isIgnoreInput = true;
		CrateOpeningScreen crateScreen = ScreenManager.instance.crateOpeningScreen as CrateOpeningScreen;
		crateScreen.GetNextReward();
	}

	/// <summary>
	/// Each layer helper restarts its layer at its "Start" state with Play, then picks a variant
	/// through triggers; resetting a GoToIdle trigger keeps a leftover one from skipping the next
	/// intro.
	/// </summary>
	public void PlayNewCardIdle()
	{
		_crateAnimator.SetBool("NewCard", true);
		_crateAnimator.Play("Start New Card");
		_crateAnimator.SetTrigger("NewCardGoToIdle");
	}

	public void StopNewCard()
	{
		_crateAnimator.SetBool("NewCard", false);
		_crateAnimator.Play("Start New Card");
		_crateAnimator.ResetTrigger("NewCardGoToIdle");
	}

	public void PlayCardType(Rarety rarity)
	{
		_crateAnimator.Play("Start Card Type");
		// The trigger name is built from the enum name, so Rarety.Epic becomes "CardTypeEpic", and
		// the controller needs a parameter for each rarity.
		_crateAnimator.SetTrigger("CardType" + rarity);
		_crateAnimator.ResetTrigger("CardTypeGoToIdle");
	}

	public void PlayCardTypeIdle(Rarety rarity)
	{
		_crateAnimator.Play("Start Card Type");
		_crateAnimator.SetTrigger("CardType" + rarity);
		_crateAnimator.SetTrigger("CardTypeGoToIdle");
	}

	public void StopCardType()
	{
		_crateAnimator.Play("Start Card Type");
		_crateAnimator.ResetTrigger("CardTypeGoToIdle");
	}

	public void PlayRays(string key)
	{
		_crateAnimator.Play("Start Rays");
		// Keys come from rarity names or "Currency", giving for example "RaysLegendary" or
		// "RaysCurrency".
		_crateAnimator.SetTrigger("Rays" + key);
		_crateAnimator.ResetTrigger("RaysGoToIdle");
	}

	public void PlayRaysIdle(string key)
	{
		_crateAnimator.Play("Start Rays");
		_crateAnimator.SetTrigger("Rays" + key);
		_crateAnimator.SetTrigger("RaysGoToIdle");
	}

	/// <summary>
	/// Restarting at "Start Rays" with no variant trigger leaves the rays layer in its empty entry
	/// state.
	/// </summary>
	public void StopRays()
	{
		_crateAnimator.Play("Start Rays");
		_crateAnimator.ResetTrigger("RaysGoToIdle");
	}

	////////////////IAnimatorStateCallback////////////////

	public void HandleOnEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Any state tagged "Opening" decides the NewCard bool before the reveal, so the badge
		// layer matches the card being opened.
		if (stateInfo.IsTag("Opening"))
		{
			if (cardData != null)
			{
				// New?
				if (CrateManager.Instance.IsCardRecentlyUnlocked(cardData.name))
				{
					_crateAnimator.SetBool("NewCard", true);
				}
				else
				{
					StopNewCard();
				}
			}
		}

		// Sparkles are hidden on entering the reveal states; the first HandleOnUpdate turns the
		// right one back on by rarity or amount.
		if (stateInfo.IsName("Crate New Card"))
		{
			_crateAnimator.Play("Start New Card");
			_crateAnimator.ResetTrigger("NewCardIdle");

			_sparkleController1.gameObject.SetActive(false);
			_sparkleController2.gameObject.SetActive(false);
			_sparkleController3.gameObject.SetActive(false);
		}
		else if (stateInfo.IsName("Crate Reward Card"))
		{
			_cardInfoPanel.SetActive(true);

			_sparkleController1.gameObject.SetActive(false);
			_sparkleController2.gameObject.SetActive(false);
			_sparkleController3.gameObject.SetActive(false);
		}
		else if (stateInfo.IsName("Crate Reward Currency"))
		{
			_sparkleController1.gameObject.SetActive(false);
			_sparkleController2.gameObject.SetActive(false);
			_sparkleController3.gameObject.SetActive(false);
		}
		else if (stateInfo.IsName("Crate Opened"))
		{
			// Entering "Crate Opened" schedules the automatic move to the target after
			// _moveRewardToTargetDelay seconds and starts accepting input meanwhile.
			DateTime now = DateTime.Now;
			DateTime requestTime = now.AddSeconds(_moveRewardToTargetDelay);		

			if (_animationExitTimerRequest == null)
			{
				_animationExitTimerRequest = TimeService.instance.CreateTrigger(now, requestTime, TriggerRewardGoToTarget, false);
			}
			else
			{
				TimeService.instance.AmendTrigger(_animationExitTimerRequest, now, requestTime, TriggerRewardGoToTarget, false, true);
			}

			isIgnoreInput = false;
			isWaitingForInput = true;
		}
		else if (stateInfo.IsTag("GoToTarget"))
		{
			// Once the reward is moving, the view is no longer waiting for input.
			isIgnoreInput = false;
			isWaitingForInput = false;
		}
		else if (stateInfo.IsName("Card Saved"))
		{
			// Consuming the unlock here is what stops later reveals of the same card from showing
			// the new-card badge.
			if (cardData != null)
			{
				// Mark it as viewed.
				CrateManager.Instance.ConsumeRecentlyUnlockedCard(cardData.name);
			}

			DateTime now = DateTime.Now;
			// Reuses _animationExitTimerRequest, now aimed at GetNextReward after
			// _openNextCrateDelay seconds.
			DateTime requestTime = now.AddSeconds(_openNextCrateDelay);

			if (_animationExitTimerRequest == null)
			{
				_animationExitTimerRequest = TimeService.instance.CreateTrigger(now, requestTime, GetNextReward, false);
			}
			else
			{
				TimeService.instance.AmendTrigger(_animationExitTimerRequest, now, requestTime, GetNextReward, false, true);
			}


			isIgnoreInput = false;
		}
		else if (stateInfo.IsName("Crate Appeared"))
		{
			// Input is blocked while the crate appears and is allowed again by the opening states
			// below.
			isIgnoreInput = true;
		}
		else if (stateInfo.IsName("Crate First Opening"))
		{
			isIgnoreInput = false;
		}
		else if (stateInfo.IsName("Crate Additional Opening"))
		{
			isIgnoreInput = false;
		}

		_firstStateUpdate = true;
	}

	public void HandleOnUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (_firstStateUpdate)
		{
			// Reaching "Crate Reward Card" needs a card reward set, because cardData is read here
			// without a null check.
			if (stateInfo.IsName("Crate Reward Card"))
			{
				_infoFadeController.gameObject.SetActive(true);
				_infoFadeController.FadeIn();

				PlayRays(cardData.Rarety.ToString());
				PlayCardType(cardData.Rarety);

				// Rare gets sparkle 1, Epic gets sparkle 2 with the card shine, Legendary gets
				// sparkle 3 with the shine trigger, and other rarities get no sparkle.
				if (cardData.Rarety == Rarety.Rare)
				{
					_sparkleController1.gameObject.SetActive(true);
					_sparkleController1.StartSparkle();
				}
				else if (cardData.Rarety == Rarety.Epic)
				{
					_sparkleController2.gameObject.SetActive(true);
					_sparkleController2.StartSparkle();
					_cardShineAnimator.enabled = true;
					_cardShineAnimator.SetTrigger("Shine");
				}
				else if (cardData.Rarety == Rarety.Legendary)
				{
					_sparkleController3.gameObject.SetActive(true);
					_sparkleController3.StartSparkle();
					_cardShineAnimator.SetTrigger("Shine");
				}
			}
			else if (stateInfo.IsName("Crate Reward Currency"))
			{
				_infoFadeController.gameObject.SetActive(true);
				_infoFadeController.FadeIn();

				// Ensure these in are the correct state
				StopNewCard();
				StopCardType();
				
				PlayRays("Currency");

				// Sparkle count follows the same amount split as the currency groups in
				// SetCurrencyData.
				if (currencyAmount == 1)
				{
					_sparkleController1.gameObject.SetActive(true);
					_sparkleController1.StartSparkle();
				}
				else if (currencyAmount == 2)
				{
					_sparkleController2.gameObject.SetActive(true);
					_sparkleController2.StartSparkle();
				}
				else 
				{
					_sparkleController3.gameObject.SetActive(true);
					_sparkleController3.StartSparkle();
				}
			}
			else if (stateInfo.IsName("Crate Opened"))
			{
				// Deactivates the object of each sparkle controller whose isActive is false.
				if (!_sparkleController1.isActive) _sparkleController1.gameObject.SetActive(false);
				if (!_sparkleController2.isActive) _sparkleController2.gameObject.SetActive(false);
				if (!_sparkleController3.isActive) _sparkleController3.gameObject.SetActive(false);

				if (cardData != null)
				{
					// The progress bar is skipped when the card type cannot be resolved or no
					// stats exist for this rarity and level.
					CardType? cardType = CardManager.CardTypeFromCard(cardData);

					if (cardType != null)
					{
						CdCardUpgradeStatData stats = CdDatabaseDataProvider.Instance.GetCardsProgression(cardType.Value).GetStats(cardData.Rarety, cardLevelData.level);

						if (stats != null)
						{
							_progressionAnimator.enabled = true;
							// Fill fraction is owned count over cards needed, for example 3 of 10
							// giving 0.3; float division means a zero NbCards gives infinity or
							// NaN instead of throwing.
							_progressionAnimator.SetFloat("Progress", ((float)cardLevelData.count) / ((float)stats.NbCards));
							_progressionAnimator.SetTrigger("Fill");
						}
					}
				}
			}
			else if (stateInfo.IsTag("GoToTarget"))
			{
				// Fades the info panel out as the reward leaves; it is activated first in case it
				// was hidden.
				_infoFadeController.gameObject.SetActive(true);
				_infoFadeController.FadeOut();
			}

			_firstStateUpdate = false;
		}
	}

	public void HandleOnExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}

	#endregion
}
