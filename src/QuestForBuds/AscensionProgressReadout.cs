/*
 * Drives the ascension progress bar and its row of reward crates from the wallet's ascension level
 * and invested cash. Refresh reads the crate goals for the current level and works out three
 * things: the slot where the crate row starts, which crate gets a free button and which a buy
 * button, and the bar's fill fraction. It then either fills the bar and repositions the crates, or
 * starts a coroutine that empties the bar, plays a sparkle, moves the crates and ends in
 * HandleCrateUnlockAnimationComplete, which clears the busy flag and refreshes again. While
 * animationInProgress is set or the game manager is ascending, Refresh does nothing. The buy and
 * free entry points open crates through the crate manager, after a confirmation dialog when that
 * option is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{
public class AscensionProgressReadout : EtSingletonComponent<AscensionProgressReadout>
{
    /// <summary>
    /// True for the length of the unlock coroutine. Refresh returns early while it is set, and
    /// OnDisable uses it to finish an interrupted unlock.
    /// </summary>
    public bool animationInProgress { get; private set; } = false;

    [Header("References")]
    [SerializeField] RectTransform[] _crateSlots;

    [SerializeField] ProgressBarCrateView[] _rewards;

    [SerializeField] Transform _progressBarContainer;

    [SerializeField] Image _progressFill;

    [SerializeField] Animator _progressBarAnimator;

    [SerializeField] SparkleUI _crateSparkle;


    [Header("Settings")]
    [SerializeField]
    [Tooltip("Refers to the position/slot of the current target crate (first slot on the right side of the progress bar).")]
    int _currentGoalCrateSlotIndex;

    [SerializeField] AnimationCurve _barFillAnimatonCurve;

    [SerializeField] float _barFillDuration = 0.25f;

    [SerializeField] float _barEmptyDuration = 0.75f;

    [SerializeField] float _crateRefreshDuration = 1.0f;


    /// <summary>
    /// True until the first FillBarTo call, which then snaps instead of animating. It also stops
    /// ShouldStartCrateUnlockAnimation from treating a bar that starts full as a completion.
    /// </summary>
    bool _firstFillBarAnimation = true;
    /// <summary>
    /// Holds "progress-level" from the last check on the non-regular workflow, so the same state
    /// cannot start the unlock animation twice in a row.
    /// </summary>
    private string _lastUnlockAnimationKey = string.Empty;
    /// <summary>
    /// Set when an unlock finishes and consumed by the next ShouldStartCrateUnlockAnimation call,
    /// so the Refresh inside HandleCrateUnlockAnimationComplete does not restart the animation on
    /// the regular workflow.
    /// </summary>
    bool _unlockAnimationJustCompleted = false;


    /// <summary>
    /// Fill fraction the bar was last sent to. FinishFillCoroutine snaps to it, and the unlock
    /// check compares against it.
    /// </summary>
    float _previousProgressValue = 0.0f;

    /// <summary>
    /// Level seen at the last non-animating Refresh. An unlock only plays when the level is
    /// unchanged, so reaching a new ascension level resets the bar without it.
    /// </summary>
    int _previousAscensionLevel = 0;

    // Support
    Coroutine _fillBarCoroutine;
    Coroutine _crateUnlockedCoroutine;

    bool _freeButtonVisibility = true;
    bool _buyButtonVisibility = true;
    bool _triggerCrateConfirmationPopup = true;


    /// <summary>
    /// Coroutines stop when the object is disabled. This snaps the bar to its last target and
    /// completes an unfinished unlock; otherwise animationInProgress would stay true and block
    /// every later Refresh.
    /// </summary>
    protected void OnDisable()
    {
        FinishFillCoroutine();

        if (animationInProgress)
        {
            HandleCrateUnlockAnimationComplete();
        }
    }

    public void Initialize()
    {
        for (int i = 0; i < _rewards.Length; i++)
        {
            _rewards[i].Initialize(this);
        }

        _crateSparkle.gameObject.SetActive(false);

        // Seeding the level here lets the first Refresh see an unchanged level.
        _previousAscensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
        // -1 is never a real fill, so the first Refresh always reaches FillBarTo. Because
        // _firstFillBarAnimation is still true, that first call snaps the bar.
        _previousProgressValue = -1.0f;
        animationInProgress = false;

        Refresh();
    }

    public void Refresh()
    {
        if (animationInProgress || CdGameManager.Instance.isAscending)
        {
            return;
        }

        int ascensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
        float investedCash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.InvestedCash);
        CrateGoalData goalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
        // With no goal data for this level, the readout is left as it was.
        if (goalData == null) return;

        int crateSlotIndex;
        int freeCrateIndex = -1;
        int buyCrateIndex = -1;
        float progress = 0f;

        // In this branch the bar is pinned full and only a free crate is offered, never a buy
        // crate.
        bool isTrickDickMoment = CdGameManager.Instance.userData.isTrickDickMoment(goalData);
        if (isTrickDickMoment)
        {
            int? savedIndex = null;
            // Any exception from reading currentGoalIndex is swallowed and treated as no current
            // goal (-1).
            try { if (goalData.currentGoalIndex.HasValue) savedIndex = goalData.currentGoalIndex.Value; }
            catch (Exception) { }
            int currentGoalIndex = savedIndex ?? (-1);
            // The row shifts left by the goal index so the current goal's crate lands in the goal
            // slot. Example: goal slot 3 and goal index 2 put crate 0 in slot 1, the free crate 1
            // in slot 2 and crate 2 in slot 3.
            if (currentGoalIndex != -1)
            {
                // Trick Dick Moment
                crateSlotIndex = _currentGoalCrateSlotIndex - currentGoalIndex;
                freeCrateIndex = currentGoalIndex - 1;
            } else {
                // Trick Dick Moment, just after reaching the final goal
                crateSlotIndex = _currentGoalCrateSlotIndex - goalData.NbGoals;
                // With no current goal, every goal is passed. The last crate (NbGoals - 1) becomes
                // the free one and the row shifts one step past the last goal.
                freeCrateIndex = goalData.NbGoals - 1;
            }
            progress = 1.0f;
        }
        else
        {
            int? savedIndex = null;
            try { if (goalData.currentGoalIndex.HasValue) savedIndex = goalData.currentGoalIndex.Value; }
            catch (Exception) { }
            int currentGoalIndex = savedIndex ?? (-1);
            if (currentGoalIndex != -1)
            {
                // In progress
                crateSlotIndex = _currentGoalCrateSlotIndex - currentGoalIndex;
                freeCrateIndex = currentGoalIndex - 1;
                // The crate for the current goal carries the buy button.
                buyCrateIndex = currentGoalIndex + 0;
                float start = 0.0f;
                // Goals act as cumulative cash thresholds, and progress is measured from the
                // previous goal, or from 0 for the first. Example: goals 100 and 300, goal index
                // 1, invested 200 gives start 100, range 200, value 100, progress 0.5.
                if (currentGoalIndex > 0)
                {
                    start = goalData.GetGoal(currentGoalIndex - 1);
                }
                float range = goalData.GetGoal(currentGoalIndex) - start;
                float value = investedCash - start;

                progress = value / range;
            } else {
                // Fully done
                crateSlotIndex = _currentGoalCrateSlotIndex - goalData.NbGoals;
                freeCrateIndex = goalData.NbGoals - 1;
                progress = 1.0f;
            }
        }
        // When the unlock plays, the crates, the buttons and _previousAscensionLevel are left to
        // the coroutine and to the Refresh that follows it.
        if (ShouldStartCrateUnlockAnimation(progress, ascensionLevel))
        {
            _crateUnlockedCoroutine = StartCoroutine(CrateUnlockAnimation(crateSlotIndex, freeCrateIndex, buyCrateIndex));
        }
        else
        {
            _previousAscensionLevel = ascensionLevel;
            // This is an exact float comparison, so an unchanged progress value skips the fill
            // animation and the bounce.
            if (progress != _previousProgressValue)
            {
                FillBarTo(_previousProgressValue, progress, true);
            }
            RefreshCrates(crateSlotIndex);
            RefreshButtons(freeCrateIndex, buyCrateIndex, investedCash, goalData);
        }
    }

    /// <summary>
    /// Walks the crates with a running slot index that starts at crateSlotIndex. A crate whose slot
    /// falls outside _crateSlots is hidden, and a crate right of the goal slot floats. Example: a
    /// start of -1 hides crate 0 and places crate 1 in slot 0.
    /// </summary>
    private void RefreshCrates(int crateSlotIndex)
    {
        for (int i = 0; i < _rewards.Length; i++)
        {
            if (crateSlotIndex >= 0 && crateSlotIndex < _crateSlots.Length)
            {
                ProgressBarItemView reward = _rewards[i];
                reward.Show(true);
                PutItemInSlot(reward, _crateSlots[crateSlotIndex]);
                reward.SetFloating(crateSlotIndex > _currentGoalCrateSlotIndex);
            }
            else
            {
                ProgressBarItemView reward = _rewards[i];
                reward.Show(false);
            }
            crateSlotIndex++;
        }
    }

    private void PutItemInSlot(ProgressBarItemView crate, RectTransform slot)
    {
        crate.SetSlot(slot);
    }

    /// <summary>
    /// Clears every button first, then indexes _rewards directly, so any index other than -1 must
    /// lie within it. The visibility flags can suppress either kind of button.
    /// </summary>
    private void RefreshButtons(int freeCrateIndex, int buyCrateIndex, float investedCash, CrateGoalData crateGoalData)
    {
        HideButtons();

        if (freeCrateIndex != -1 && _freeButtonVisibility)
        {
            _rewards[freeCrateIndex].ShowFree();
        }
        if (buyCrateIndex != -1 && _buyButtonVisibility)
        {
            _rewards[buyCrateIndex].ShowBuy(crateGoalData.GetAscensionCrateMultiplicativeDiscount());
        }
    }

    private void HideButtons()
    {
        for (int i = 0; i < _rewards.Length; i++)
        {
            _rewards[i].HideButtons();
        }
    }

    /// <summary>
    /// Retrieves the transform of the GameObject corresponding to the position/location
    /// associated with the current reward (the last of the two crates).
    /// </summary>
    public Transform GetFreeCrateTransform()
    {
        int freeCratePosition = _currentGoalCrateSlotIndex-1;
        // Null when the slot before the goal slot does not exist, or when this level's first goal
        // is not yet achieved.
        if (freeCratePosition < 0 || freeCratePosition > _crateSlots.Length-1)
        {
            return null;
        }

        int ascensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
        CrateGoalData goalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
        if (!goalData.firstGoalAchieved)
        {
            return null;
        }

        return _crateSlots[_currentGoalCrateSlotIndex-1];
    }

    /// <summary>
    /// Retrieves the transform of the GameObject corresponding to the position/location
    /// associated with the next reward.
    /// </summary>
    public Transform GetNextCrateTransform()
    {
        if (_currentGoalCrateSlotIndex < 0 || _currentGoalCrateSlotIndex > _crateSlots.Length-1)
        {
            return null;
        }

        int ascensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
        CrateGoalData goalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
        // No current goal index means all goals are done, so there is no next crate.
        if (!goalData.currentGoalIndex.HasValue)
        {
            return null;
        }

        return _crateSlots[_currentGoalCrateSlotIndex];
    }

    public Transform GetProgressBarTransform()
    {
        return _progressBarContainer;
    }


    public void BuyCrate(ProgressBarCrateView pCrateView)
    {
        // With the popup on, the purchase runs only from the dialog's confirm callback. Without
        // it, the purchase runs at once and the "AscensionCrates" sound is played here.
        if (_triggerCrateConfirmationPopup)
        {
            string label = "Would you like to open the " + pCrateView.Crate.name + " now for " + pCrateView.RealCost + " gems?";
            BasicDialog popup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true, false);
            popup.Initialize("Confirmation",
                  label,
                  null,
                  () =>
                  {
                      BuyCrate(pCrateView.Crate, pCrateView.RealCost);
                  }, false, false, null, null, "AscensionCrates", "CloseButton");
        }
        else
        {
            BuyCrate(pCrateView.Crate, pCrateView.RealCost);
            AudioManager.instance.PlaySound("AscensionCrates");
        }
    }
    public void FreeCrate(ProgressBarCrateView pCrateView)
    {
        // Same flow as the public BuyCrate, with no cost in the message or the call.
        if (_triggerCrateConfirmationPopup)
        {
            string label = "Would you like to open the " + pCrateView.Crate.name + " now?";
            BasicDialog popup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true, false);
            popup.Initialize("Confirmation",
                  label,
                  null,
                  () =>
                  {
                      FreeCrate(pCrateView.Crate);
                  }, false, false, null, null, "AscensionCrates", "CloseButton");
        }
        else
        {
            FreeCrate(pCrateView.Crate);
            AudioManager.instance.PlaySound("AscensionCrates");
        }
    }

    /// <summary>
    /// Spends premium currency first, with tracking info whose source is "ascend_" plus the crate
    /// name, then opens the crate at the "ascend" location.
    /// </summary>
    private void BuyCrate(CdCrateData pCrate, int pCost)
    {
        string openLocationString = "ascend";
        string keyString = "ascend_" + pCrate.name;
        SoltaVex.Services.Mentor.MentorInfo mentorInfo = new SoltaVex.Services.Mentor.MentorInfo();
        mentorInfo.currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(CurrencyType.Premium);
        // The amount is negative because this is a spend.
        mentorInfo.amount = -pCost;
        mentorInfo.source = keyString;
        mentorInfo.subSource = "ascend";
        mentorInfo.itemName = pCrate.name;
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.Premium, -pCost, mentorInfo);
        CrateManager.instance.StartOpenCrate(pCrate, openLocationString, true, false, false);
    }

    /// <summary>
    /// Opens the crate at the same location as a purchase, with no currency change.
    /// </summary>
    private void FreeCrate(CdCrateData pCrate)
    {
        string openLocationString = "ascend";
        CrateManager.instance.StartOpenCrate(pCrate, openLocationString, true, false, false);
    }

    private void FillBarTo(float start, float target, bool animate)
    {
        // The target is stored before anything else, so an animation cut short still leaves
        // FinishFillCoroutine and the unlock check with the right value.
        _previousProgressValue = target;

        // Animates only when asked, when the object is active (a coroutine cannot start otherwise)
        // and after the first call. Every other case snaps the bar, and the snap also clears the
        // first-call flag.
        if (animate && gameObject.activeInHierarchy && !_firstFillBarAnimation)
        {
            if (_fillBarCoroutine != null)
            {
                // Stopping the old fill keeps two coroutines from writing fillAmount at once.
                StopCoroutine(_fillBarCoroutine);
            }

            _fillBarCoroutine = StartCoroutine(FillCoroutine(_progressFill, start, target, _barFillDuration));
            if (_progressBarAnimator != null && _progressBarAnimator.isActiveAndEnabled)
            {
                _progressBarAnimator.SetTrigger("Flash");
            }

            Transform nextCrateTransform = GetNextCrateTransform();
            if (nextCrateTransform != null)
            {
                ProgressBarItemView nextCrateReward = nextCrateTransform.GetComponentInChildren<ProgressBarItemView>();
                if (nextCrateReward != null)
                {
                    nextCrateReward.TriggerBounce();
                }
            }
        }
        else
        {
            _firstFillBarAnimation = false;
            FinishFillCoroutine();
        }
    }

    private IEnumerator FillCoroutine(Image progressbar, float start, float target, float duration)
    {
        // Runs on unscaled time, so it still plays while timeScale is 0. Example: start 0.2,
        // target 0.6 and a curve value of 0.5 give 0.4. The final assignment lands exactly on
        // target.
        progressbar.fillAmount = start;

        float time = 0;
        float normalizedTime = 0;
        float range = target - start;

        while (time < duration)
        {
            time = time + Time.unscaledDeltaTime;
            normalizedTime = Mathf.Clamp01(time / duration);
            progressbar.fillAmount = start + range * _barFillAnimatonCurve.Evaluate(normalizedTime);

            yield return new WaitForEndOfFrame();
        }

        progressbar.fillAmount = target;
    }

    private void FinishFillCoroutine()
    {
        if (_fillBarCoroutine != null)
        {
            StopCoroutine(_fillBarCoroutine);
            _fillBarCoroutine = null;
        }

        // Snaps to the last recorded target, which may be the target of an animation that was just
        // stopped.
        _progressFill.fillAmount = _previousProgressValue;
    }

    private bool ShouldStartCrateUnlockAnimation(float progress, int currentAscensionLevel)
    {
        // The just-completed flag is cleared on every call, whichever branch runs.
        bool justCompleted = _unlockAnimationJustCompleted;
        _unlockAnimationJustCompleted = false;
        PlantsScreen plantsScreen = ScreenManager.Instance.plantsScreen;
        if (!plantsScreen.useRegularAscensionWorkflow)
        {
            // && binds tighter than ||. The fill counts as complete either when the bar reached 1
            // after the first fill, or when progress fell below the last value because a goal was
            // passed. Example: 0.9 then 0.1 on the same level returns true.
            bool fillComplete = !_firstFillBarAnimation && progress >= 1.0f || _previousProgressValue > progress;
            bool sameAscensionLevel = _previousAscensionLevel == currentAscensionLevel;

            string currentKey = $"{progress}-{currentAscensionLevel}";

            // A repeat of the last progress and level returns false without updating the key, even
            // when the other conditions hold.
            if (currentKey == _lastUnlockAnimationKey)
            {
                return false;
            }

            _lastUnlockAnimationKey = currentKey;
            return fillComplete && sameAscensionLevel;
        }
        else
        {
            bool fillComplete = !_firstFillBarAnimation && progress >= 1.0f || _previousProgressValue > progress;
            bool sameAscensionLevel = _previousAscensionLevel == currentAscensionLevel;
            // The regular workflow also waits for no dialog to be open and for the previous unlock
            // not to have just finished.
            bool noDialogOpen = !plantsScreen.isDialogOpen;
            return fillComplete && sameAscensionLevel && noDialogOpen && !justCompleted;
        }
    }

    /// <summary>
    /// Hides buttons and bounces the free crate, then snaps the bar to 0, triggers "Empty" and
    /// starts the sparkle. It waits _barEmptyDuration, moves the crates, waits
    /// _crateRefreshDuration and completes. These waits use scaled time, unlike the fill. Buttons
    /// stay hidden until the completing Refresh.
    /// </summary>
    private IEnumerator CrateUnlockAnimation(int crateSlotIndex, int freeCrateIndex, int buyCrateIndex)
    {
        animationInProgress = true;
        HideButtons();

        if (freeCrateIndex >= 0 && freeCrateIndex < _rewards.Length)
        {
            _rewards[freeCrateIndex].TriggerBounceWithFlash();
        }

        // This records 0 as the last value, so the Refresh after completion animates the bar up
        // from empty.
        FillBarTo(_previousProgressValue, 0.0f, false);
        _progressBarAnimator.SetTrigger("Empty");

        // FX
        _crateSparkle.gameObject.SetActive(true);
        _crateSparkle.StartSparkle();

        yield return new WaitForSeconds(_barEmptyDuration);

        // Uses the slot index computed when the unlock started.
        RefreshCrates(crateSlotIndex);

        _progressBarAnimator.ResetTrigger("Empty");

        yield return new WaitForSeconds(_crateRefreshDuration);

        HandleCrateUnlockAnimationComplete();
    }

    /// <summary>
    /// Called at the end of the coroutine and from OnDisable. The flag is cleared before Refresh so
    /// that Refresh is not blocked, and the just-completed flag stops it from restarting the unlock
    /// straight away.
    /// </summary>
    public void HandleCrateUnlockAnimationComplete()
    {
        animationInProgress = false;
        _unlockAnimationJustCompleted = true;

        _crateSparkle.gameObject.SetActive(false);

        if (_crateUnlockedCoroutine != null)
        {
            StopCoroutine(_crateUnlockedCoroutine);
        }

        Refresh();

        PlantsScreen plantsScreen = ScreenManager.Instance.plantsScreen;
        if (plantsScreen != null)
        {
            plantsScreen.UpdateDialogVisibility();
        }
    }

    public void ModifyFreeButtonsVisibility(bool visibility)
    {
        _freeButtonVisibility = visibility;
        // Refreshes so the new visibility applies at once.
        Refresh();
    }

    public void ModifyBuyButtonsVisibility(bool visibility)
    {
        _buyButtonVisibility = visibility;
        Refresh();
    }

    public void ModifyCrateConfirmationPopupVisibility(bool visibility)
    {
        // No refresh is needed because this is only read when a crate button is pressed.
        _triggerCrateConfirmationPopup = visibility;
    }
}
}
