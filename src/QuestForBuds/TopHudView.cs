/*
 * Drives the top HUD. Initialize sets up the currency readouts, the level progress bar and the two
 * store shortcut buttons, and subscribes to the static video-ad completion event that OnDestroy
 * removes again. The cash readout switches between a normal and a gold look depending on whether
 * the grow-duration multiplier is active. RefreshVideoAdMultiplierDisplay applies that look and
 * owns one timer, _bonusTimer, whose trigger calls the same method back so the look can revert on
 * its own, while Update reads that timer each frame for the countdown text. The remaining methods
 * let other code show, hide, disable or locate single HUD items by HudItem, several of which live
 * on the AscensionProgressReadout singleton.
 */
using ElriNix;
using SoltaVex.Services.Time;
using SoltaVex.Services.VideoAds;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class TopHudView : EtSingletonComponent<TopHudView>
    {
        #region Members
        /// <summary>
        /// One of the two panels SetHudStyle toggles; Initialize turns both on.
        /// </summary>
        [SerializeField] private GameObject _mini;
        public GameObject mini { get { return _mini; } }

        [SerializeField] private GameObject _extended;
        public GameObject extended { get { return _extended; } }

        #region Currency Readouts
        /// <summary>
        /// Each readout is initialized by Initialize; a null array is skipped there.
        /// </summary>
        [SerializeField] protected CurrencyReadout[] _currencyReadouts;
        #endregion

        #region Level/XP

        [SerializeField] private PlayerProgressReadout _playerLevelProgressBar;
        #endregion

        #region Call to Action
        [SerializeField] private Button _moreGemsButton;
        [SerializeField] private Button _moreGuanoButton;
        #endregion

        #region UI references for FTUE action
        /// <summary>
        /// Each item can span several objects: ModifyVisibility toggles all of them, while
        /// GetTransform returns only element 0, so an item must have at least one entry before its
        /// transform is requested.
        /// </summary>
        [Header("UI references for FTUE actions")]
        [SerializeField] private GameObject[] _cashContainer;
        [SerializeField] private GameObject[] _gemContainer;
        [SerializeField] private GameObject[] _guanoContainer;
        [SerializeField] private GameObject[] _playerLevelContainer;
        /// <summary>
        /// Single object for HudItem.CHARACTER; GetCharacterQuestButtonTransform returns its
        /// transform, or null when it is unassigned.
        /// </summary>
        [SerializeField] private GameObject _character;

        #endregion

        #region Video Ad Bonus
        [Header("Video Ad Bonus References")]
        [SerializeField] private GameObject _remainingTimeContainer;
        [SerializeField] private TextMeshProUGUI _remainingTime;

        [SerializeField] private TextMeshProUGUI _cashAmount;
        [SerializeField] private TextMeshProUGUI _cashSymbol;

        [SerializeField] private Color _cashNormalColor = Color.green;
        [SerializeField] private Color _cashGoldColor = Color.yellow;

        [SerializeField] private Image _cashNormalIcon;
        [SerializeField] private Image _cashGoldIcon;

        [SerializeField] private SparkleUI _cashGoldSparkles;

        /// <summary>
        /// Non-null only while the gold multiplier look is shown; Update uses it as the signal to
        /// tick the countdown.
        /// </summary>
        private Timer _bonusTimer;
        #endregion
        #endregion

        #region Initialization
        /// <summary>
        /// Has to run before the HUD is used, since the readouts, progress bar and buttons are set
        /// up only here; both panels end up active, the same as the default branch of SetHudStyle.
        /// </summary>
        public void Initialize()
        {

            if (_currencyReadouts != null)
            {
                foreach (var readout in _currencyReadouts)
                {
                    readout.Initialize();
                }
            }

            // This static event is unsubscribed in OnDestroy, so a destroyed HUD is no longer
            // referenced by VideoAdsManager.
            VideoAdsManager.onVideoAdComplete += HandleVideoAdComplete;

            _playerLevelProgressBar.Initialize();

            // Each shortcut sets the store tab before showing the store screen, so the screen
            // opens on that tab, without a transition.
            _moreGemsButton.onClick.AddListener(() =>
            {
                (ScreenManager.Instance.storeScreen as StoreScreen).SetTab(StoreScreen.TabType.Gem);
                ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            });

            _moreGuanoButton.onClick.AddListener(() =>
            {
                (ScreenManager.Instance.storeScreen as StoreScreen).SetTab(StoreScreen.TabType.Guano);
                ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            });

            _mini.SetActive(true);
            _extended.SetActive(true);
        }

        #endregion

        #region Ad Callback
        /// <summary>
        /// Every ad type arrives here; only a fully watched ad triggers a refresh, and the refresh
        /// rereads the multiplier state from VideoAdsManager instead of checking the type.
        /// </summary>
        private void HandleVideoAdComplete(VideoAdType videoAdType, CompletionStatus status)
        {
            if (status == CompletionStatus.FULL_PLAYBACK_COMPLETION)
            {
                RefreshVideoAdMultiplierDisplay();
            }
        }

        #endregion

        #region Unity Methods

        protected override void OnDestroy()
        {
            VideoAdsManager.onVideoAdComplete -= HandleVideoAdComplete;
            base.OnDestroy();
        }

        #endregion

        #region Visibility
        /// <summary>
        /// MINI shows only the mini panel, NONE hides both and any other style shows both; the ad
        /// bonus look is then refreshed to match.
        /// </summary>
        public void SetHudStyle(HudStyle style)
        {
            switch (style)
            {
                case HudStyle.MINI:
                    _mini.SetActive(true);
                    _extended.SetActive(false);
                    break;
                case HudStyle.NONE:
                    _mini.SetActive(false);
                    _extended.SetActive(false);
                    break;
                default:
                    _mini.SetActive(true);
                    _extended.SetActive(true);
                    break;
            }
            RefreshVideoAdMultiplierDisplay();
        }
        #endregion

        #region Video Ad Bonuses

        /// <summary>
        /// Called from the ad callback, SetHudStyle and the timer's own trigger. While the
        /// multiplier is active the timer spans the ad record's start time to start plus
        /// activeSeconds, e.g. a start of 12:00:00 with 600 active seconds ends at 12:10:00; when
        /// it fires it calls back here, and once the manager reports the multiplier inactive the
        /// else branch cancels the timer and restores the normal look.
        /// </summary>
        public void RefreshVideoAdMultiplierDisplay()
        {

            // Refresh ad bonus display
            if (VideoAdsManager.Instance.isGrowDurationMultiplierActive)
            {

                // Initialize timer
                if (_bonusTimer == null)
                {
                    VideoAdRecord videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(VideoAdType.GrowDurationMultiplierVideoAd);
                    _bonusTimer = TimeService.instance.CreateTrigger(videoAdRecord.startTime, videoAdRecord.startTime.AddSeconds(VideoAdsManager.Instance.growDurationMultiplierData.activeSeconds), RefreshVideoAdMultiplierDisplay, false);

                }
                _cashAmount.color = _cashGoldColor;
                _cashSymbol.color = _cashGoldColor;
                _remainingTimeContainer.SetActive(true);
                // Set here as well so the text is correct before the next Update.
                _remainingTime.text = FormattingUtilities.GetFormattedDigitalTime(VideoAdsManager.Instance.growDurationMultiplierRemainingTime, false);

                _cashGoldIcon.gameObject.SetActive(true);
                _cashNormalIcon.gameObject.SetActive(false);

                _cashGoldSparkles.gameObject.SetActive(true);
                // Started only when not already running, so repeated refreshes don't restart the
                // effect.
                if (!_cashGoldSparkles.isActive)
                {
                    _cashGoldSparkles.StartSparkle();
                }
            }
            else
            {
                // Dispose of timer
                if (_bonusTimer != null)
                {
                    // The field is passed by ref and then set to null explicitly, so Update stops
                    // ticking and the next active refresh creates a fresh timer.
                    TimeService.instance.CancelTrigger(ref _bonusTimer);
                    _bonusTimer = null;
                }

                _cashAmount.color = _cashNormalColor;
                _cashSymbol.color = _cashNormalColor;
                _remainingTimeContainer.SetActive(false);

                _cashGoldIcon.gameObject.SetActive(false);
                _cashNormalIcon.gameObject.SetActive(true);

                _cashGoldSparkles.gameObject.SetActive(false);
            }
        }

        #endregion



        #region Hud Main Method
        private void Update()
        {
            // Update timer display
            if (_bonusTimer != null)
            {
                // Reads the timer's own remaining time rather than the manager's.
                _remainingTime.text = FormattingUtilities.GetFormattedDigitalTime(_bonusTimer.remainingTime, false);
            }
        }

        /// <summary>
        /// hudStyle isn't read, so every style gets the same transform. Array items return their
        /// first object, the goal crates come from AscensionProgressReadout, and any unlisted item
        /// returns null.
        /// </summary>
        public Transform GetTransform(HudStyle hudStyle, HudItem item)
        {
            switch (item)
            {
                case HudItem.CASH: return _cashContainer[0].transform;
                case HudItem.GEMS: return _gemContainer[0].transform;
                case HudItem.GUANO: return _guanoContainer[0].transform;
                case HudItem.PLAYER_LEVEL: return _playerLevelContainer[0].transform;
                case HudItem.CHARACTER: return _character.transform;
                case HudItem.CURRENT_GOAL_CRATE: return AscensionProgressReadout.instance.GetNextCrateTransform();
                case HudItem.AVAILABLE_GOAL_CRATE: return AscensionProgressReadout.instance.GetFreeCrateTransform();
                default: break;
            }

            return null;
        }

        /// <summary>
        /// Array items toggle every object and skip a null array, progress bar items are forwarded
        /// to the AscensionProgressReadout singleton, and unlisted items are ignored.
        /// </summary>
        public void ModifyVisibility(HudItem item, bool visibility)
        {
            switch (item)
            {
                case HudItem.CASH:
                    if (_cashContainer != null)
                    {
                        foreach (var gameObject in _cashContainer)
                        {
                            gameObject.SetActive(visibility);
                        }
                    }
                    break;
                case HudItem.GEMS:
                    if (_gemContainer != null)
                    {
                        foreach (var gameObject in _gemContainer)
                        {
                            gameObject.SetActive(visibility);
                        }
                    }
                    break;
                case HudItem.GUANO:
                    if (_guanoContainer != null)
                    {
                        foreach (var gameObject in _guanoContainer)
                        {
                            gameObject.SetActive(visibility);
                        }
                    }
                    break;
                case HudItem.PLAYER_LEVEL:
                    if (_playerLevelContainer != null)
                    {
                        foreach (var gameObject in _playerLevelContainer)
                        {
                            gameObject.SetActive(visibility);
                        }
                    }
                    break;
                case HudItem.CHARACTER:
                    if (_character != null)
                    {
                        _character.SetActive(visibility);
                    }
                    break;
                case HudItem.PROGRESS_BAR:
                    AscensionProgressReadout.instance.gameObject.SetActive(visibility);
                    break;
                case HudItem.PROGRESS_BAR_FREE_BUTTON:
                    AscensionProgressReadout.instance.ModifyFreeButtonsVisibility(visibility);
                    break;
                case HudItem.PROGRESS_BAR_BUY_BUTTON:
                    AscensionProgressReadout.instance.ModifyBuyButtonsVisibility(visibility);
                    break;
                case HudItem.CRATE_CONFIRMATION_POPUP:
                    AscensionProgressReadout.instance.ModifyCrateConfirmationPopupVisibility(visibility);
                    break;

                default: break;
            }
        }

        public Transform GetCharacterQuestButtonTransform()
        {
            if (_character == null)
            {
                return null;
            }

            return _character.transform;
        }

        /// <summary>
        /// Only items backed by buttons change: GEMS and GUANO use the store shortcut buttons,
        /// PLAYER_LEVEL and CHARACTER use a Button on the objects themselves, and the progress bar
        /// buttons and all other items are left as they are.
        /// </summary>
        public void ModifyInteractivity(HudItem item, bool interactivity)
        {
            switch (item)
            {
                case HudItem.GEMS:
                    if (_moreGemsButton != null)
                    {
                        _moreGemsButton.interactable = interactivity;
                    }
                    break;

                case HudItem.GUANO:
                    if (_moreGuanoButton != null)
                    {
                        _moreGuanoButton.interactable = interactivity;
                    }
                    break;

                case HudItem.PLAYER_LEVEL:
                    if (_playerLevelContainer != null)
                    {
                        foreach (var gameObject in _playerLevelContainer)
                        {
                            // Objects without a Button are skipped, so purely visual parts of the
                            // container are left alone.
                            Button button = gameObject.transform.GetComponent<Button>();
                            if (button != null)
                            {
                                button.interactable = interactivity;
                            }
                        }
                    }
                    break;

                case HudItem.CHARACTER:
                    if (_character != null)
                    {
                        Button button = _character.transform.GetComponent<Button>();
                        if (button != null)
                        {
                            button.interactable = interactivity;
                        }
                    }
                    break;

                case HudItem.PROGRESS_BAR_FREE_BUTTON:
                    break;
                case HudItem.PROGRESS_BAR_BUY_BUTTON:
                    break;

                default: break;
            }
        }
        #endregion
    }
}
