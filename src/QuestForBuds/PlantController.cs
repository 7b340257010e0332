using System;
using System.Collections.Generic;
using UnityEngine;
using ElriNix;
using SoltaVex.Services.Time;

namespace QuestForBuds
{
    /// <summary>
    /// Runs the plant of one deck slot: grows it off CdIdleCollectionManager's tick, harvests it
    /// automatically when a trimmer automates it or waits for the player, and takes upgrades and
    /// trimmers. The saved state and the economics stay in PlantData; viewers listen to the events.
    /// </summary>
    public class PlantController : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Levels bought per press of the buy button.
        /// </summary>
        private const int BUY_QUANTITY = 1;

        private static readonly List<PlantController> _controllers = new List<PlantController>();

        private DeckSlot _deckSlot;
        private PlantData _plantData;
        private bool _isInitialized;

        private CdIdleCollectionManager _tickSource;
        private UserWallet _wallet;

        /// <summary>
        /// Grow duration set by SpeedUpPlant; 0 when none. It lasts until the running harvest
        /// completes.
        /// </summary>
        private float _speedUpDuration;

        private bool _isManualCollecting;
        private float _manualCollectionPayout;

        private EtSafeAction<PlantController, float, float> _onTick = new EtSafeAction<PlantController, float, float>();
        private EtSafeAction<StrainData, PlantData> _onSetData = new EtSafeAction<StrainData, PlantData>();
        private EtSafeAction<int, float, float, int> _onDataUpdate = new EtSafeAction<int, float, float, int>();

        #endregion

        #region Events

        /// <summary>
        /// The plant level reached; 1 is the planting purchase.
        /// </summary>
        public event Action<PlantController, int> onUpgrade;
        public event Action<PlantController, float> onHarvestReady;
        public event Action<PlantController, float> onHarvestCollecting;
        public event Action<PlantController> onHarvestCollected;
        public event Action<PlantController> onTrimmerHired;

        /// <summary>
        /// Every tick: the controller, the completion ratio (-1 with no running harvest) and the
        /// seconds left.
        /// </summary>
        public EtSafeAction<PlantController, float, float> OnTick { get { return _onTick; } }

        public EtSafeAction<StrainData, PlantData> OnSetData { get { return _onSetData; } }

        /// <summary>
        /// Progression, progress toward the next breakpoint, cost of the next purchase and its
        /// quantity.
        /// </summary>
        public EtSafeAction<int, float, float, int> OnDataUpdate { get { return _onDataUpdate; } }

        #endregion

        #region Properties

        public DeckSlot deckSlot
        {
            get { return _deckSlot; }
        }

        public PlantData plantData
        {
            get { return _plantData; }
        }

        /// <summary>
        /// The player's record of the strain card planted here.
        /// </summary>
        public UserCardRecord levelData
        {
            get { return CdGameManager.Instance.userData.ownedCards.GetData(_plantData.strainCardName); }
        }

        /// <summary>
        /// Seconds one harvest takes.
        /// </summary>
        public float growDuration
        {
            get { return _speedUpDuration > 0f ? _speedUpDuration : _plantData.GetEffectiveDuration(levelData.level); }
        }

        public float growDurationWithoutVideoAdSpeedUp
        {
            get { return _speedUpDuration > 0f ? _speedUpDuration : _plantData.GetEffectiveDuration(levelData.level, false); }
        }

        /// <summary>
        /// A harvest runs once the plant is unlocked and planted.
        /// </summary>
        private bool isGrowing
        {
            get { return _plantData != null && _plantData.isUnlock && _plantData.progression > 0 && _plantData.startTime != DateTime.MinValue; }
        }

        #endregion

        #region Lookup

        public static PlantController GetControllerByDeckSlot(DeckSlot slot)
        {
            return _controllers.Find(c => c != null && c._isInitialized && c._deckSlot == slot);
        }

        public static PlantController GetControllerFromData(StrainData strainData)
        {
            if (strainData == null)
            {
                return null;
            }
            return _controllers.Find(c => c != null && c._isInitialized && c._plantData.strainCardName == strainData.name);
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Binds the slot's saved plant. Called again when the pot unlocks, so it rebinds without
        /// subscribing twice and refreshes the viewers.
        /// </summary>
        public void Initialize(DeckSlot slot)
        {
            CdGameManager gameManager = CdGameManager.Instance;

            _deckSlot = slot;
            _plantData = gameManager.userData.PlantBySlot(slot);
            _plantData.Initialize();

            _controllers.RemoveAll(c => c == null);
            if (!_controllers.Contains(this))
            {
                _controllers.Add(this);
            }

            Unsubscribe();
            _tickSource = CdIdleCollectionManager.Instance;
            _tickSource.OnTick.AddListener(HandleTick);
            _wallet = gameManager.userData.wallet;
            _wallet.onCashChanged += HandleCashChanged;

            // At boot the plants' last harvests tell how long the game was away (welcome-back
            // screen); a running harvest started at the latest harvest.
            if (!gameManager.isInitialized && _plantData.progression > 0 && _plantData.startTime > gameManager.lastSessionLatestPlantHarvest)
            {
                gameManager.lastSessionLatestPlantHarvest = _plantData.startTime;
            }

            _isInitialized = true;

            if (gameManager.isInitialized)
            {
                _onSetData.Fire(_plantData.strainCardData, _plantData);
                ForceDataRefreshForViewers();
                ForceRefreshForTimerReady();
            }
        }

        private void OnDestroy()
        {
            Unsubscribe();
            _controllers.Remove(this);
        }

        private void Unsubscribe()
        {
            if (_tickSource != null)
            {
                _tickSource.OnTick.RemoveListener(HandleTick);
            }
            if (_wallet != null)
            {
                _wallet.onCashChanged -= HandleCashChanged;
            }
        }

        #endregion

        #region Growing

        public float GetHarvestCompletionRatio()
        {
            if (!isGrowing)
            {
                return -1f;
            }
            if (_isManualCollecting || _plantData.isHarvestWaiting)
            {
                return 1f;
            }
            return Mathf.Clamp01((float)(GetElapsedSeconds() / growDuration));
        }

        public float GetSecondsLeftBeforeHarvest()
        {
            if (_plantData == null || _plantData.strainCardData == null)
            {
                return 0f;
            }
            if (!isGrowing)
            {
                return growDuration;
            }
            if (_isManualCollecting || _plantData.isHarvestWaiting)
            {
                return 0f;
            }
            return Mathf.Max(0f, growDuration - (float)GetElapsedSeconds());
        }

        /// <summary>
        /// What the plant pays in the durationSeconds that end at target: every completed harvest
        /// when it auto-collects, at most the one harvest that then waits for the player otherwise.
        /// </summary>
        public float ComputePayout(DateTime target, int durationSeconds)
        {
            if (!isGrowing || _isManualCollecting || _plantData.isHarvestWaiting)
            {
                return 0f;
            }

            float duration = growDuration;
            int harvestsAtTarget = GetHarvestCount(target, duration);
            int harvestsAtStart = GetHarvestCount(target.AddSeconds(-durationSeconds), duration);
            if (!_plantData.hasAutoCollect)
            {
                harvestsAtTarget = Mathf.Min(harvestsAtTarget, 1);
                harvestsAtStart = Mathf.Min(harvestsAtStart, 1);
            }

            return (harvestsAtTarget - harvestsAtStart) * _plantData.GetEffectivePayout(_plantData.progression);
        }

        /// <summary>
        /// Overrides the grow duration until the running harvest completes.
        /// </summary>
        public void SpeedUpPlant(float seconds)
        {
            _speedUpDuration = seconds;
        }

        private double GetElapsedSeconds()
        {
            return (TimeService.instance.now - _plantData.startTime).TotalSeconds;
        }

        /// <summary>
        /// Harvests completed from the running one's start up to time.
        /// </summary>
        private int GetHarvestCount(DateTime time, float duration)
        {
            if (duration <= 0f)
            {
                return 0;
            }
            double count = Math.Floor((time - _plantData.startTime).TotalSeconds / duration);
            return count > 0 ? (int)Math.Min(count, int.MaxValue) : 0;
        }

        /// <summary>
        /// Completes the harvests due since the last tick (several after a pause when the plant
        /// auto-collects), then reports the timer.
        /// </summary>
        private void HandleTick()
        {
            if (isGrowing && !_isManualCollecting)
            {
                if (_plantData.isHarvestWaiting)
                {
                    // A trimmer with harvest automation takes in the harvest that waits.
                    if (_plantData.hasAutoCollect)
                    {
                        float waitingPayout = _plantData.waitingPayout;
                        _plantData.waitingPayout = 0f;
                        RestartGrowing(TimeService.instance.now);
                        CollectAutomatically(waitingPayout);
                    }
                }
                else
                {
                    float duration = growDuration;
                    int harvests = GetHarvestCount(TimeService.instance.now, duration);
                    if (harvests > 0)
                    {
                        _speedUpDuration = 0f;
                        float payout = _plantData.GetEffectivePayout(_plantData.progression);
                        if (_plantData.hasAutoCollect)
                        {
                            RestartGrowing(_plantData.startTime.AddSeconds((double)harvests * duration));
                            CollectAutomatically(payout * harvests);
                        }
                        else
                        {
                            _plantData.waitingPayout = payout;
                            if (onHarvestReady != null)
                            {
                                onHarvestReady(this, payout);
                            }
                        }
                    }
                }
            }

            _onTick.Fire(this, GetHarvestCompletionRatio(), GetSecondsLeftBeforeHarvest());
        }

        private void RestartGrowing(DateTime start)
        {
            _plantData.startTime = start;
            _plantData.isFirstHarvest = false;
        }

        /// <summary>
        /// The wallet is credited first; the viewers hide the amount behind an offset while the
        /// buds fly.
        /// </summary>
        private void CollectAutomatically(float payout)
        {
            _wallet.AddAmount(CurrencyType.Game, payout, null);
            if (onHarvestCollecting != null)
            {
                onHarvestCollecting(this, payout);
            }
            if (onHarvestCollected != null)
            {
                onHarvestCollected(this);
            }
        }

        #endregion

        #region Manual harvest

        /// <summary>
        /// The player starts harvesting by hand. The waiting payout leaves the saved plant so a
        /// save taken while the buds fly doesn't hold it beside the part already credited.
        /// </summary>
        public void StartManualCollection()
        {
            if (_isManualCollecting || _plantData == null || !_plantData.isHarvestWaiting)
            {
                return;
            }

            _isManualCollecting = true;
            _manualCollectionPayout = _plantData.waitingPayout;
            _plantData.waitingPayout = 0f;

            if (onHarvestCollecting != null)
            {
                onHarvestCollecting(this, _manualCollectionPayout);
            }
        }

        /// <summary>
        /// Ends the hand harvest and starts the next one; creditWallet adds the payout to the
        /// wallet (the viewers that credit it themselves pass false).
        /// </summary>
        public void ManualCollect(bool creditWallet)
        {
            if (!_isManualCollecting)
            {
                StartManualCollection();
                if (!_isManualCollecting)
                {
                    return;
                }
            }

            float payout = _manualCollectionPayout;
            _isManualCollecting = false;
            _manualCollectionPayout = 0f;
            RestartGrowing(TimeService.instance.now);

            if (creditWallet)
            {
                _wallet.AddAmount(CurrencyType.Game, payout, null);
            }

            EtMessenger.Fire(E_CdEventType.OnManualHarvest.ToString());
            if (onHarvestCollected != null)
            {
                onHarvestCollected(this);
            }
            ForceDataRefreshForViewers();
        }

        /// <summary>
        /// The viewers' buds have landed and their offsets are cleared.
        /// </summary>
        public void OnHarvestFullyCollectedHandler()
        {
            ForceDataRefreshForViewers();
        }

        #endregion

        #region Upgrades and trimmers

        /// <summary>
        /// Buys the next levels when the pot is unlocked and the wallet holds their cost.
        /// </summary>
        public void Upgrade()
        {
            if (_plantData == null || !_plantData.isUnlock)
            {
                return;
            }
            if (_wallet.GetAmount(CurrencyType.Game) < GetUpgradeCost())
            {
                return;
            }

            _plantData.Upgrade(BUY_QUANTITY, this, _deckSlot);

            if (onUpgrade != null)
            {
                onUpgrade(this, _plantData.progression);
            }
            ForceDataRefreshForViewers();
        }

        public void HirePlantManager(PlantManagerData manager)
        {
            _plantData.RegisterPlantManager(manager, manager.record);
            ForceDataRefreshForViewers();

            if (onTrimmerHired != null)
            {
                onTrimmerHired(this);
            }
        }

        /// <summary>
        /// After an ascension: the plant starts over, with the strain the new deck gave it.
        /// </summary>
        public void Reset()
        {
            _speedUpDuration = 0f;
            _isManualCollecting = false;
            _manualCollectionPayout = 0f;
            _plantData.Reset();

            _onSetData.Fire(_plantData.strainCardData, _plantData);
            ForceDataRefreshForViewers();
        }

        private float GetUpgradeCost()
        {
            return _plantData.strainCardData.GetTotalCost(_plantData.progression + 1, _plantData.progression + BUY_QUANTITY);
        }

        #endregion

        #region Viewers

        /// <summary>
        /// Re-sends a waiting harvest so the timer visuals show it ready.
        /// </summary>
        public void ForceRefreshForTimerReady()
        {
            if (_plantData != null && !_isManualCollecting && _plantData.isHarvestWaiting && onHarvestReady != null)
            {
                onHarvestReady(this, _plantData.waitingPayout);
            }
        }

        /// <summary>
        /// Sends progression, breakpoint progress and the next purchase. Costs read every plant, so
        /// nothing is sent before the game manager has initialized them all.
        /// </summary>
        public void ForceDataRefreshForViewers()
        {
            if (_plantData == null || !CdGameManager.Instance.isInitialized)
            {
                return;
            }

            int nextBreakpoint = _plantData.NextBreakpoint;
            float breakpointProgress = nextBreakpoint < 0 ? 1f : _plantData.GetBreakpointProgress(nextBreakpoint);
            _onDataUpdate.Fire(_plantData.progression, breakpointProgress, GetUpgradeCost(), BUY_QUANTITY);
        }

        private void HandleCashChanged(float amount)
        {
            ForceDataRefreshForViewers();
        }

        #endregion
    }
}
