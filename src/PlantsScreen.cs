/*
 * Runs the plants screen: Initialize hooks wallet, user-data, billing and video-ad events to
 * refresh methods and sets up one plant view per DeckSlot. UpdateScreen is the central refresh. It
 * updates the ascension readout, the helicopter, the video-ad sparkles and the promo packages, and
 * then, unless the regular ascension workflow is suspended or an animation is running, picks the
 * crate dialog through UpdateDialogVisibilityInternal. Silver, Gold and Trick Dick dialogs are
 * loaded from Resources on first show and reused after that. Two open flags shared by the show,
 * close and critter methods decide which dialog may open, with silver taking precedence over gold.
 */
using UnityEngine;
using UnityEngine.UI;
using SoltaVex.Services.Time;
using ElriNix;
using QuestForBuds;
using SoltaVex.PlotPoints;
using System;

public class PlantsScreen : ScreenBase
{
    /// <summary>
    /// Indexed by the integer value of each DeckSlot, so element i must belong to slot i.
    /// RefreshVideoAdMultiplierDisplay also reads element i for sparkle i, so this array needs an
    /// entry for every DeckSlot value and at least as many entries as _videoAdActiveSparkles.
    /// </summary>
    [SerializeField] private QuestForBuds.PlantView[] _plantViewers;
    [SerializeField] private Animator _plantLevelOverallAnimator;
    [SerializeField] private QuestForBuds.AscensionProgressReadout _ascensionProgressReadout;
    [SerializeField] private QuestForBuds.RangerDicksHelicopterView _rangerDicksHelicopter;
    [SerializeField] private GameObject _dialogContainer;
    [SerializeField] private QuestForBuds.CritterContainer _critterContainer;
    [SerializeField] private QuestForBuds.VideoAdDisplay _videoAdDisplay;
    [SerializeField] private QuestForBuds.VideoAdDisplay _epsMultiplierVideoAdDisplay;
    [SerializeField] private QuestForBuds.PromoPackageView[] _promoItems;
    /// <summary>
    /// Sparkle i belongs to plant view i and is lit only while the grow-duration multiplier is
    /// active and that plant's progression is above zero.
    /// </summary>
    [SerializeField, Tooltip("Order matters! 1-5")] private ElriNix.SparkleUI[] _videoAdActiveSparkles;

    [SerializeField] private PlotPointSequenceData _trickDickIntroSequence;
    [SerializeField] private PlotPointSequenceData _trickDickOutroSequence;

    /// <summary>
    /// Each dialog stays null until its Load method instantiates it from Resources; every later
    /// show reuses that same instance.
    /// </summary>
    private TrickDickDialog _trickDickDialog;
    private SilverCrateDialog _silverCrateDialog;
    private GoldCrateDialog _goldCrateDialog;

    /// <summary>
    /// TimeService trigger that calls RefreshVideoAdMultiplierDisplay again when the multiplier's
    /// active window ends; it is non-null only during an active window.
    /// </summary>
    private Timer _bonusTimer;

    /// <summary>
    /// Each flag is set just before its crate dialog is shown and cleared by the matching close
    /// handler; the Trick Dick close handler also clears the silver flag. While either flag is set,
    /// the other crate dialog is blocked and the critter stays hidden.
    /// </summary>
    private bool _isSilverCrateDialogOpen;
    private bool _isGoldCrateDialogOpen;

    /// <summary>
    /// When false, UpdateScreen and UpdateDialogVisibility make no dialog decisions at all;
    /// SuspendRegularAscensionWorkflow and ResumeRegularAscensionWorkflow toggle it.
    /// </summary>
    private bool _useRegularAscensionWorkflow = true;

    public QuestForBuds.AscensionProgressReadout ascensionProgressReadout { get { return _ascensionProgressReadout; } }

    public bool useRegularAscensionWorkflow { get { return _useRegularAscensionWorkflow; } }

    public TrickDickDialog trickDickDialog { get { return _trickDickDialog; } }
    public SilverCrateDialog silverCrateDialog { get { return _silverCrateDialog; } }
    public GoldCrateDialog goldCrateDialog { get { return _goldCrateDialog; } }

    public bool isDialogOpen
    {
        get
        {
            return _isSilverCrateDialogOpen || _isGoldCrateDialogOpen;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        QuestForBuds.VideoAdsManager.onVideoAdComplete += HandleVideoAdComplete;

        EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.wallet.onInvestedCashChanged += OnInvestedCashChanged;
        EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.wallet.onAscensionLevelChanged += OnAscensionLevelChanged;
        EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.onPropertyChanged += OnUserDataPropertyChangedHandler;

        // Casting each enum value to int gives the array index, so a DeckSlot whose value is 2
        // initializes _plantViewers[2].
        foreach (QuestForBuds.DeckSlot deck in Enum.GetValues(typeof(QuestForBuds.DeckSlot)))
        {
            int i = (int)deck;
            _plantViewers[i].Initialize(deck);
        }

        _ascensionProgressReadout.Initialize();
        _critterContainer.Initialize();
        _videoAdDisplay.Initialize();
        _epsMultiplierVideoAdDisplay.Initialize();

        // The promo array is optional; when it is null, promos are skipped here as well as in
        // UpdateScreen and HandleProductsReceived.
        if (_promoItems != null)
        {
            foreach (QuestForBuds.PromoPackageView promoPackage in _promoItems)
                promoPackage.Initialize();
        }

        EtSingletonComponent<QuestForBuds.BillingPlugin>.instance.OnPromoTimerChanged += UpdateScreen;
        QuestForBuds.BillingPlugin.OnRequestProducts += HandleProductsReceived;
        // The purchase callback ignores the error argument, so every purchase result, failed ones
        // included, triggers a full screen refresh.
        QuestForBuds.BillingPlugin.OnPurchaseProduct += delegate (QuestForBuds.BillingPlugin.Product product, string transactionId, string error)
        {
            UpdateScreen();
        };

        // The helicopter starts hidden; UpdateScreen and the dialog show and close methods set its
        // state later.
        _rangerDicksHelicopter.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        QuestForBuds.VideoAdsManager.onVideoAdComplete -= HandleVideoAdComplete;
    }

    private void HandleVideoAdComplete(VideoAdType videoAdType, SoltaVex.Services.VideoAds.CompletionStatus status)
    {
        // Only a fully watched ad refreshes the sparkles; every other completion status leaves the
        // display as it is.
        if (status == SoltaVex.Services.VideoAds.CompletionStatus.FULL_PLAYBACK_COMPLETION)
            RefreshVideoAdMultiplierDisplay();
    }

    private void HandleProductsReceived(string error)
    {
        // On success the handler unsubscribes itself, so the promo views refresh once after the
        // first successful product list. An error keeps the subscription for a later request.
        if (error == null)
        {
            QuestForBuds.BillingPlugin.OnRequestProducts -= HandleProductsReceived;

            if (_promoItems != null)
            {
                foreach (QuestForBuds.PromoPackageView promoPackage in _promoItems)
                    promoPackage.Refresh();
            }
        }
    }

    public void OnInvestedCashChanged(float amount)
    {
        UpdateScreen();
    }

    public void OnAscensionLevelChanged(float amount)
    {
        UpdateScreen();
    }

    private void OnUserDataPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the isDickTricked property matters here; changes to any other property name are
        // ignored.
        if (e.PropertyName == "isDickTricked")
        {
            _ascensionProgressReadout.Refresh();
        }
    }

    public override void OnScreenEnter()
    {
        base.OnScreenEnter();
        UpdateScreen();
    }

    public void UpdateScreen()
    {
        // The readout refreshes only while it is active in the hierarchy.
        if (_ascensionProgressReadout != null && _ascensionProgressReadout.gameObject.activeInHierarchy)
        {
            _ascensionProgressReadout.Refresh();
        }

        // Silver-crate state comes from isTrickDickMoment. Both flags are read once and passed on,
        // so the helicopter and the dialog choice see the same values.
        bool isSilverCrateReached = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.isTrickDickMoment(null);
        bool isGoldCrateReached = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.isGoldCrateUnlocked(null);
        _rangerDicksHelicopter.UpdateState(isSilverCrateReached, isGoldCrateReached, null, 0f);


        RefreshVideoAdMultiplierDisplay();

        if (_promoItems != null)
        {
            foreach (QuestForBuds.PromoPackageView promoPackage in _promoItems)
            {
                // Both branches refresh the promo view; availability decides only whether it is
                // shown.
                if (promoPackage.promoAvailableForPurchase())
                {
                    promoPackage.Refresh();
                    promoPackage.gameObject.SetActive(true);
                }
                else
                {
                    promoPackage.Refresh();
                    promoPackage.gameObject.SetActive(false);
                }
            }
        }
        // While the workflow is suspended, this whole block is skipped: no dialog opens or closes,
        // and the plant views keep their current visibility.
        if (_useRegularAscensionWorkflow)
        {
            //If Animation is currently running, show plants and don't do further processing for dialogs
            if (_ascensionProgressReadout.animationInProgress)
            {
                ShowAllPlantViews(true);
            }
            else
            {
                
                UpdateDialogVisibilityInternal(isSilverCrateReached, isGoldCrateReached);
                
            }
        }

        // This runs on every update whatever the workflow state, so each plant controller
        // re-checks its timer.
        foreach (QuestForBuds.PlantController plantController in EtSingletonComponent<QuestForBuds.CdGameManager>.instance.plantControllers)
            plantController.ForceRefreshForTimerReady();
    }

    /// <summary>
    /// Sets the sparkles from the multiplier state. On the first call during an active window it
    /// creates a trigger from the ad record's startTime to startTime plus activeSeconds; with 300
    /// active seconds, a start at 12:00 gives an end at 12:05. The trigger's callback re-enters
    /// this method, and once the multiplier reports inactive the inactive branch cancels it.
    /// </summary>
    private void RefreshVideoAdMultiplierDisplay()
    {
        if (QuestForBuds.VideoAdsManager.instance.isGrowDurationMultiplierActive)
        {
            // The null check keeps a single trigger per active window instead of adding one on
            // every refresh.
            if (_bonusTimer == null)
            {
                QuestForBuds.VideoAdRecord videoAdRecord = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.GetVideoAdRecord(VideoAdType.GrowDurationMultiplierVideoAd);
                _bonusTimer = TimeService.instance.CreateTrigger(videoAdRecord.startTime, videoAdRecord.startTime.AddSeconds(QuestForBuds.VideoAdsManager.instance.growDurationMultiplierData.activeSeconds), RefreshVideoAdMultiplierDisplay);
            }

            for (int i = 0; i < _videoAdActiveSparkles.Length; ++i)
            {
                if (_plantViewers[i].plantController.plantData.progression > 0)
                {
                    _videoAdActiveSparkles[i].gameObject.SetActive(true);

                    // A sparkle that is already running is not restarted, so repeated refreshes do
                    // not reset its animation.
                    if (!_videoAdActiveSparkles[i].isActive)
                        _videoAdActiveSparkles[i].StartSparkle();
                }
                else
                    _videoAdActiveSparkles[i].gameObject.SetActive(false);
            }
        }
        else
        {
            if (_bonusTimer != null)
            {
                // The field is cleared after cancelling, so the next active window builds a fresh
                // trigger.
                TimeService.instance.CancelTrigger(ref _bonusTimer);
                _bonusTimer = null;
            }

            for (int i = 0; i < _videoAdActiveSparkles.Length; ++i)
            {
                _videoAdActiveSparkles[i].gameObject.SetActive(false);
            }
        }
    }

    //Called every time you tap on a Plant
    public void UpdateDialogVisibility()
    {
        // Taps made while another screen is current change nothing.
        if (ScreenManager.instance.currentScreenID == ScreenID.Plants)
        {
            bool isSilverCrateReached = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.isTrickDickMoment(null);
            bool isGoldCrateReached = EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.isGoldCrateUnlocked(null);
            if (_useRegularAscensionWorkflow)
            {
                UpdateDialogVisibilityInternal(isSilverCrateReached, isGoldCrateReached);
            }
        }
    }

    //Internal Call with reference to previously determined reaches
    private void UpdateDialogVisibilityInternal(bool isSilverCrateReached, bool isGoldCrateReached)
    {
        // Silver wins whenever it is reached: it opens even over an open gold dialog, which is
        // then closed. Gold is considered only when silver is not reached and no silver dialog is
        // flagged open. With neither, all plant views are shown. The critter check runs in every
        // case.
        if (isSilverCrateReached)
        {
            // If the dialog object is already active, only the mini HUD is reapplied. If it is
            // flagged open but inactive, the flag check prevents a second Show.
            if(_silverCrateDialog!=null && _silverCrateDialog.gameObject.activeSelf)
            {
                EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
            }
            else if (_isSilverCrateDialogOpen == false)
            {
                _isSilverCrateDialogOpen = true;
                ShowSilverCrateDialog();

                // When a gold instance exists, clearing the gold flag is left to its close path.
                // Without an instance nothing can be closed, so the flag is cleared here directly.
                if (_isGoldCrateDialogOpen)
                {
                    if (_goldCrateDialog != null)
                    {
                        _goldCrateDialog.Close();
                    }
                    else
                        _isGoldCrateDialogOpen = false;
                }
            }
        }
        else if (isGoldCrateReached && !_isSilverCrateDialogOpen)
        {
            if (_goldCrateDialog != null && _goldCrateDialog.gameObject.activeSelf)
            {
                EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
            }
            else if (_isGoldCrateDialogOpen == false)
            {
                _isGoldCrateDialogOpen = true;
                ShowGoldCrateDialog();
            }
        }
        else
        {
            ShowAllPlantViews(true);
        }

        UpdateCritterVisibility(true);
    }

    public void UpdateCritterVisibility(bool tryShow)
    {
        if (tryShow)
        {
            // The critter is shown only when no crate dialog is flagged open, the critter manager
            // reports a critter active, no ScreenManager dialog is open and Plants is the current
            // screen. Failing any one of these hides it.
            if (_isSilverCrateDialogOpen || _isGoldCrateDialogOpen || !EtSingletonComponent<QuestForBuds.CritterManager>.Instance.critterActive || EtSingletonComponent<ScreenManager>.Instance.isDialogOpen || EtSingletonComponent<ScreenManager>.Instance.currentScreenID != ScreenID.Plants)
            {
                _critterContainer.Show(false);
            }
            else
            {
                _critterContainer.Show(true);
            }
        }
        else
        {
            _critterContainer.Show(false);
        }
    }

    public override void OnScreenExit()
    {
        base.OnScreenExit();
        UpdateCritterVisibility(false);
    }

    public override void OnObscured()
    {
        base.OnObscured();
        UpdateCritterVisibility(false);
    }

    public override void OnUnobscured()
    {
        base.OnUnobscured();
        // Unobscuring re-runs the full check instead of forcing the critter visible.
        UpdateCritterVisibility(true);
    }

    public QuestForBuds.PlantView GetPlantView(QuestForBuds.DeckSlot slot)
    {
        int slotindex = (int)slot;
        // Slots outside the array return null. ShowAllPlantViews uses the result directly, so it
        // expects a viewer for every DeckSlot value.
        if (slotindex>=0 && slotindex < _plantViewers.Length)
        {
            return _plantViewers[slotindex];
        }
        else
        {
            return null;
        }
    }

    public void ShowAllPlantViews(bool show)
    {
        foreach(QuestForBuds.DeckSlot deck in System.Enum.GetValues(typeof(QuestForBuds.DeckSlot)))
        {
            QuestForBuds.PlantView pv = GetPlantView(deck);
            // Comparing activeSelf first skips SetActive when the view is already in the requested
            // state.
            if (pv.gameObject.activeSelf != show)
                pv.gameObject.SetActive(show);
        }
    }

    public void ShowPlantLevelOverallRewardPopup(int pBreakpoint, float pTotalQuantity)
    {
        EtSingletonComponent<AudioManager>.instance.PlaySound("AllPlantsBreakpoint");
        _plantLevelOverallAnimator.SetTrigger("Play");
    }

    /// <summary>
    /// Instantiates the prefab at the container's position and parents it under the container. The
    /// dialog is kept inactive until Show, initialized, and subscribed to onClosed. The null check
    /// makes later calls no-ops, so the close handler is attached only once.
    /// </summary>
    public void LoadTrickDickDialog()
    {
        if (_trickDickDialog == null)
        {
            TrickDickDialog dialogPrefab = Resources.Load<TrickDickDialog>("Prefabs/Dialogs/Trick Dick Dialog");
            GameObject dialogGameObject = Instantiate(dialogPrefab.gameObject, _dialogContainer.transform.position, Quaternion.identity, _dialogContainer.transform);
            _trickDickDialog = dialogGameObject.GetComponent<TrickDickDialog>();
            // Local scale is reset to one after parenting, so the dialog takes the container's
            // scale unchanged.
            _trickDickDialog.transform.localScale = Vector3.one;
            _trickDickDialog.gameObject.SetActive(false);
            _trickDickDialog.Initialize();
            _trickDickDialog.onClosed += HandleTrickDickDialogClosedEvent;
        }
    }

    void HandleTrickDickDialogClosedEvent(DialogBase dialog)
    {
        // The silver flag is cleared only after this refresh. While it is still set,
        // UpdateDialogVisibilityInternal cannot reopen the silver dialog during this call. The
        // outro overlay plays only if the user is now isDickTricked.
        UpdateScreen();
        EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.EXTENDED);        _rangerDicksHelicopter.ShowHelicopter(true);
        if (EtSingletonComponent<QuestForBuds.CdGameManager>.Instance.userData.isDickTricked)
        {
            PlotPointDialog.ShowOverlaySequence(_trickDickOutroSequence, null);
        }
        _isSilverCrateDialogOpen = false;
    }

    public void ShowTrickDickIntro()
    {
        // ShowTrickDickDialog is passed as the callback of the intro overlay sequence, so the
        // dialog opens after that sequence.
        PlotPointDialog.ShowOverlaySequence(_trickDickIntroSequence, ShowTrickDickDialog);
    }

    /// <summary>
    /// Both branches perform the same steps; the second loads the dialog first. Showing switches
    /// the HUD to mini and hides the plant views and the helicopter while the dialog is up.
    /// </summary>
    public void ShowTrickDickDialog()
    {
        if (_trickDickDialog != null)
        {
            EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
            _trickDickDialog.Show();
            ShowAllPlantViews(false);
            _rangerDicksHelicopter.ShowHelicopter(false);
        }
        else
        {
            LoadTrickDickDialog();
            if (_trickDickDialog != null)
            {
                EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
                _trickDickDialog.Show();
                ShowAllPlantViews(false);
                _rangerDicksHelicopter.ShowHelicopter(false);
            }
        }
    }

    public void LoadSilverCrateDialog()
    {
        if (_silverCrateDialog == null)
        {
            SilverCrateDialog dialogPrefab = Resources.Load<SilverCrateDialog>("Prefabs/Dialogs/Silver Crate Dialog");
            GameObject dialogGameObject = Instantiate(dialogPrefab.gameObject, _dialogContainer.transform.position, Quaternion.identity, _dialogContainer.transform);
            _silverCrateDialog = dialogGameObject.GetComponent<SilverCrateDialog>();
            _silverCrateDialog.transform.localScale = Vector3.one;
            _silverCrateDialog.gameObject.SetActive(false);
            _silverCrateDialog.Initialize();
            _silverCrateDialog.onClosed += HandleSilverCrateDialogClosedEvent;
        }
    }

    void HandleSilverCrateDialogClosedEvent(DialogBase dialog)
    {
        // The flag is cleared before UpdateScreen, so if the silver crate is still reached, this
        // refresh can open the silver dialog again at once.
        _isSilverCrateDialogOpen = false;
        UpdateScreen();
        EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.EXTENDED);
        _rangerDicksHelicopter.ShowHelicopter(true);
    }

    public void ShowSilverCrateDialog()
    {
        if (_silverCrateDialog != null)
        {
            EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
            _silverCrateDialog.Show();
            ShowAllPlantViews(false);
            _rangerDicksHelicopter.ShowHelicopter(false);
        }
        else
        {
            LoadSilverCrateDialog();
            if (_silverCrateDialog != null)
            {
                EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
                _silverCrateDialog.Show();
                ShowAllPlantViews(false);
                _rangerDicksHelicopter.ShowHelicopter(false);
            }
        }
    }

    void LoadGoldCrateDialog()
    {
        if (_goldCrateDialog == null)
        {
            GoldCrateDialog dialogPrefab = Resources.Load<GoldCrateDialog>("Prefabs/Dialogs/Gold Crate Dialog");
            GameObject dialogGameObject = Instantiate(dialogPrefab.gameObject, _dialogContainer.transform.position, Quaternion.identity, _dialogContainer.transform);
            _goldCrateDialog = dialogGameObject.GetComponent<GoldCrateDialog>();
            _goldCrateDialog.transform.localScale = Vector3.one;
            _goldCrateDialog.gameObject.SetActive(false);
            _goldCrateDialog.Initialize();
            _goldCrateDialog.onClosed += HandleGoldCrateDialogClosedEvent;
        }
    }

    void HandleGoldCrateDialogClosedEvent(DialogBase dialog)
    {
        // The extended HUD is set before the refresh, so a dialog reopened by UpdateScreen can
        // switch the HUD back to mini.
        _isGoldCrateDialogOpen = false;
        EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.EXTENDED);
        UpdateScreen();
        _rangerDicksHelicopter.ShowHelicopter(true);
    }

    public void ShowGoldCrateDialog()
    {
        if (_goldCrateDialog != null)
        {
            EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
            _goldCrateDialog.Show();
            ShowAllPlantViews(false);
            _rangerDicksHelicopter.ShowHelicopter(false);
        }
        else
        {
            LoadGoldCrateDialog();
            if (_goldCrateDialog != null)
            {
                EtSingletonComponent<TopHudView>.Instance.SetHudStyle(HudStyle.MINI);
                _goldCrateDialog.Show();
                ShowAllPlantViews(false);
                _rangerDicksHelicopter.ShowHelicopter(false);
            }
        }
    }

    /// <summary>
    /// Only the flag changes; nothing refreshes until ResumeRegularAscensionWorkflow is called.
    /// </summary>
    public void SuspendRegularAscensionWorkflow()
    {
        _useRegularAscensionWorkflow = false;
    }

    public void ResumeRegularAscensionWorkflow()
    {
        _useRegularAscensionWorkflow = true;
        // Refreshing the readout and then calling UpdateScreen applies any pending dialog decision
        // as soon as the workflow resumes.
        _ascensionProgressReadout.Refresh();
        UpdateScreen();
    }
}
