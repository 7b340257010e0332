namespace QuestForBuds
{
    using SoltaVex.Core;
    using SoltaVex.GenericStore;
    using SoltaVex.PlotPoints;
    using SoltaVex.Services.Mentor;
    using ElriNix;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using UnityEngine;

    /// <summary>
    /// Holds user data.
    /// </summary>
    /// <seealso cref="SoltaVex.GenericStore.GSObject"/>
    /// <seealso cref="SoltaVex.Services.Mentor.IMentorUserData"/>
    public class UserData : GSObject, IMentorUserData
    {
        #region Public Events

        public event PropertyChangedEventHandler onPropertyChanged;

        #endregion

        #region Public Properties

        #region Generic Properties

        /// <summary>
        /// Gets or sets the client version.
        /// </summary>
        /// <value>
        /// The client version as <see cref="String"/>.
        /// </value>
        public string clientVersion
        {
            get
            {
                // The current bundle version is used only as the default when no value has been
                // stored yet, so a fresh save reports the running build.
                return GetProperty<string>(TrackedBundleVersion.Current.version, "clientVersion");
            }

            set
            {
                SetProperty(value, "clientVersion");
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether it is the first time the game has been played after install.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is new install; otherwise, <c>false</c>.
        /// </value>
        public bool newInstall
        {
            get
            {
                // Defaults to true so a save with no stored flag counts as a fresh install.
                return GetProperty<bool>(true, "newInstall");
            }

            set
            {
                SetProperty(value, "newInstall");
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether user data has been reset.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user directed a reset of all user data; otherwise, <c>false</c>.
        /// </value>
        public bool userDataReset
        {
            get
            {
                return GetProperty<bool>(false, "userDataReset");
            }

            set
            {
                SetProperty(value, "userDataReset");
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the user's details have been reported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user details have been reported; otherwise, <c>false</c>.
        /// </value>
        public bool userDetailsReported
        {
            get
            {
                return GetProperty<bool>(false, "userDetailsReported");
            }

            set
            {
                SetProperty(value, "userDetailsReported");
            }
        }

        /// <summary>
        /// Gets or sets plant rendering quality (used for graphics settings).
        /// </summary>
        /// <value>
        /// The quality of the plant rendering as <see cref="PlantQuality"/>.
        /// </value>
        public PlantQuality plantRenderingQuality
        {
            get
            {
                return GetProperty<PlantQuality>(PlantQuality.HIGH, "plantRenderingQuality");
            }

            set
            {
                SetPropertyAndNotify(value, "plantRenderingQuality");
            }
        }

        #endregion

        #region Store Properties

        public void AddCardInShop(ShopCardRecord shopCard)
        {
            AddItemToListProperty(shopCard, "shopCards");
        }

        public void RemoveCardFromShop(ShopCardRecord shopCard)
        {
            RemoveItemFromListProperty(shopCard, "shopCards");
        }

        public void ClearCardsInShop()
        {
            // Clear current stack.
            ClearListProperty("shopCards");
        }

        /// <summary>
        /// Gets the available cards the player can acquire in the store.
        /// </summary>
        /// <value>
        /// The available cards as <see cref="List{ShopCardRecord}"/>.
        /// </value>
        public List<ShopCardRecord> availableCardsInStore
        {
            get
            {
                return GetListProperty<ShopCardRecord>("shopCards");
            }
        }

        /// <summary>
        /// Gets or sets the last store refresh time.
        /// </summary>
        /// <value>
        /// The last refresh time as <see cref="DateTime"/>.
        /// </value>
        public DateTime lastStoreRefresh
        {
            get
            {
                // MinValue default makes a never-refreshed store look long overdue, so
                // nextStoreRefresh is already in the past on first run.
                return GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.MinValue), "lastStoreRefresh").ToDateTime();
            }

            set
            {
                SetPropertyAndNotify(new SerializableDateTime(value), "lastStoreRefresh");
            }
        }

        /// <summary>
        /// Gets the next store refresh.
        /// </summary>
        /// <value>
        /// The next store refresh as <see cref="DateTime"/>.
        /// </value>
        public DateTime nextStoreRefresh
        {
            get
            {
                // Derived each time rather than stored, so changing minutesToRefreshStore takes
                // effect for existing saves; e.g. last refresh 10:00 with 30 minutes gives 10:30.
                return lastStoreRefresh.AddMinutes(CdGameManager.Instance.minutesToRefreshStore);
            }
        }

        public void UpdateStoreRefresh()
        {
            // Uses local time; every stored time here is compared against DateTime.Now, so mixing
            // in UTC would shift refresh times.
            lastStoreRefresh = DateTime.Now;
        }

        #endregion

        #region Free Crate Properties

        /// <summary>
        /// Gets or sets the number of stacked free crates.
        /// </summary>
        /// <value>
        /// The number of stacked free crates as <see cref="int"/>.
        /// </value>
        public int stackedFreeCratesCount
        {
            get
            {
                return GetProperty<int>(0, "stackedFreeCratesCount");
            }

            set
            {
                SetPropertyAndNotify(value, "stackedFreeCratesCount");
            }
        }

        /// <summary>
        /// Gets or sets the last free crate time.
        /// </summary>
        /// <value>
        /// The last free crate as <see cref="DateTime"/>.
        /// </value>
        public DateTime lastFreeCrate
        {
            get
            {
                // Unlike the store, the default is now, so the first free crate only arrives after
                // a full interval rather than immediately.
                return GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.Now), "lastFreeCrate").ToDateTime();
            }

            set
            {
                SetPropertyAndNotify(new SerializableDateTime(value), "lastFreeCrate");
            }
        }

        /// <summary>
        /// Gets the next free crate time.
        /// </summary>
        /// <value>
        /// The next free crate time as <see cref="DateTime"/>.
        /// </value>
        public DateTime nextFreeCrateTime
        {
            get
            {
                // MinValue is a sentinel meaning the stack is full and no timer runs; callers must
                // check for it before comparing against now.
                if (stackedFreeCratesCount >= CdGameManager.Instance.stackedFreeCratesLimit)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    // E.g. last crate 09:00 and 60 minutes per crate gives 10:00, regardless of
                    // how late the crate is actually claimed.
                    return lastFreeCrate.AddMinutes(CdGameManager.Instance.minutesToAcquireFreeCrate);
                }
            }
        }

        /// <summary>
        /// Updates the last time a free crate was awarded.
        /// </summary>
        public void UpdateLastFreeCrate()
        {
            // Advancing from the scheduled time rather than now keeps offline time: if three
            // intervals passed, each call moves one interval forward and the next crate can
            // already be due.
            var nextFreeCrate = nextFreeCrateTime;
            if (nextFreeCrate != DateTime.MinValue)
            {
                lastFreeCrate = nextFreeCrate;
            }
            else
            {
                // With the stack full there is no schedule to continue, so the timer restarts from
                // now once a crate is taken.
                lastFreeCrate = DateTime.Now;
            }
        }

        #endregion

        #region Tutorial Properties

        /// <summary>
        /// Gets or sets the index of the current tutorial.
        /// </summary>
        /// <value>
        /// The index of the current tutorial as <see cref="int"/>.
        /// </value>
        public int currentTutorial
        {
            get
            {
                // -1 means no tutorial has started yet.
                return GetProperty<int>(-1, "currentTutorial");
            }

            set
            {
                SetPropertyAndNotify(value, "currentTutorial");
            }
        }

        #endregion

        #region OneShot Plot Points Properties

        private List<string> triggeredOneShotSequences
        {
            get
            {
                return GetListProperty<string>("firstTimeSequences");
            }
        }

        public bool isOneShotSequenceAlreadyDisplayed(PlotPointSequenceData sequence)
        {
            if (sequence == null)
            {
                return false;
            }
            // Sequences are keyed by asset name, so renaming a sequence asset makes it play again
            // for existing players.
            var sequenceId = sequence.name; 
            // Null or unnamed sequences are never recorded, so they always report as not displayed
            // and can repeat.
            if (string.IsNullOrEmpty(sequenceId))
            {
                return false;
            }
            return triggeredOneShotSequences.Contains(sequenceId);
        }

        public void MarkSequenceAsDisplayed(PlotPointSequenceData sequence)
        {
            if (sequence == null)
            {
                return;
            }
            var sequenceId = sequence.name; 
            if (string.IsNullOrEmpty(sequenceId))
            {
                return;
            }
            // The check keeps the stored list free of duplicates; AddItemToListProperty is called
            // only for new ids.
            if (!triggeredOneShotSequences.Contains(sequenceId))
            {
                AddItemToListProperty(sequenceId, "firstTimeSequences");
            }
        }

        public void CleartTriggeredFirstTimeSequences()
        {
            ClearListProperty("firstTimeSequences");
        }

        #endregion

        #region OneShot Credit Properties

        private List<long> claimedCredits
        {
            get
            {
                return GetListProperty<long>("claimedCredits");
            }
        }

        public bool isCreditClaimed(long creditId)
        {
            return claimedCredits.Contains(creditId);
        }

        public void MarkCreditAsClaimed(long creditId)
        {
            // Ids are stored once, so claiming the same credit twice leaves a single entry.
            if (!claimedCredits.Contains(creditId))
            {
                AddItemToListProperty(creditId, "claimedCredits");
            }
        }

        public void ClearClaimedCredits()
        {
            ClearListProperty("claimedCredits");
        }

        #endregion

        #region OneShot Action Properties

        private List<string> processedOneShotActions
        {
            get
            {
                return GetListProperty<string>("oneShotActions");
            }
        }

        public bool isOneShotActionAlreadyProcessed(string actionName)
        {
            // Redundant with the IsNullOrEmpty check below; both null and empty names always
            // report as unprocessed.
            if (actionName == null) 
            {
                return false;
            }
            if (string.IsNullOrEmpty(actionName))
            {
                return false;
            }
            return processedOneShotActions.Contains(actionName);
        }

        public void MarkActionAsProcessed(string actionName)
        {
            if (actionName == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(actionName))
            {
                return;
            }
            // Prevents duplicate names in the stored list.
            if (!processedOneShotActions.Contains(actionName))
            {
                AddItemToListProperty(actionName, "oneShotActions");
            }
        }

        public void ClearProcessedOneShotActions()
        {
            ClearListProperty("oneShotActions");
        }

        #endregion

        #region Quest Properties

        public int currentQuestIndex
        {
            get
            {
                return GetProperty<int>(0, "currentQuestIndex");
            }
            set
            {
                SetPropertyAndNotify(value, "currentQuestIndex");
            }
        }

        public void AddQuestProgress(QuestProgressRecord progress)
        {
            AddItemToListProperty(progress, "currentQuestProgress");
        }

        public void RemoveQuestProgress(QuestProgressRecord progress)
        {
            RemoveItemFromListProperty(progress, "currentQuestProgress");
        }

        public void ClearQuestProgress()
        {
            // Clear current stack.
            ClearListProperty("currentQuestProgress");
        }

        /// <summary>
        /// Gets the current quest item progress.
        /// </summary>
        /// <value>
        /// The current quest itemprogress as <see cref="List{QuestProgress}"/>.
        /// </value>
        public List<QuestProgressRecord> currentQuestProgress
        {
            get
            {
                return GetListProperty<QuestProgressRecord>("currentQuestProgress");
            }
        }


        public bool questRewardsAvailable
        {
            get
            {
                return GetProperty<bool>(false, "questRewardsAvailable");
            }

            set
            {
                SetPropertyAndNotify(value, "questRewardsAvailable");
            }
        }

        public int currentQuestRewardIndex
        {
            get
            {
                return GetProperty<int>(0, "currentQuestRewardIndex");
            }

            set
            {
                SetPropertyAndNotify(value, "currentQuestRewardIndex");
            }
        }

        #endregion

        #region Wallet

        public UserWallet wallet
        {
            get
            {
                // The factory creates a wallet only when none is stored, so a new save starts with
                // an empty wallet.
                return GetProperty<UserWallet>(() => new UserWallet(), "wallet");
            }
        }

        public float GetCurrencyAmount(CurrencyType currencyType)
        {
            return wallet.GetAmount(currencyType);
        }

        public void SetCurrencyAmount(CurrencyType currencyType, float amount, MentorInfo mentorInfo)
        {
            wallet.SetAmount(currencyType, amount, mentorInfo);
        }

        public void UpdateCurrencyAmount(CurrencyType currencyType, float amount, MentorInfo mentorInfo = null)
        {
            wallet.AddAmount(currencyType, amount, mentorInfo);
        }

        #endregion

        #region Contraptions Properties

        private List<ContraptionRecord> _contraptionRecords
        {
            get
            {
                return GetListProperty<ContraptionRecord>("contraptionRecords");
            }
        }

        public ContraptionRecord GetCharacterContraptionRecord(CharacterData character)
        {
            var searchedId = ContraptionRecord.BuildId(character);
            // Linear search; the record is created and stored on first lookup, so this getter also
            // writes to the save.
            var record = _contraptionRecords.Find(rec => rec.id == searchedId);
            if (record == null)
            {
                record = new ContraptionRecord(character);
                AddItemToListProperty(record, "contraptionRecords");
            }
            return record;
        }

        #endregion

        #region Owned Card Properties

        /// <summary>
        /// Gets the user's owned cards.
        /// </summary>
        /// <value>
        /// The owned cards as <see cref="CardInventory"/>.
        /// </value>
        public CardInventory ownedCards
        {
            get
            {
                return GetProperty<CardInventory>(() => new CardInventory(), "ownedCards");
            }
        }

        #endregion

        #region GrowOp Properties

        public UserGrowOp growop
        {
            get
            {
                return GetProperty<UserGrowOp>(() => new UserGrowOp(), "growop");
            }
        }

        public void AddPlant(DeckSlot potType, PlantData plantData)
        {
            growop.AddPlant(potType, plantData);
        }

        public PlantData PlantBySlot(DeckSlot potType)
        {
            return growop.PlantBySlot(potType);
        }

        public void ClearPlantData()
        {
            growop.ClearPlantData();
        }

        #endregion

        #region Critter Properties

        public DateTime critterAppearTime
        {
            get
            {
                return GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.MinValue), "critterAppearTime").ToDateTime();
            }

            set
            {
                SetProperty(new SerializableDateTime(value), "critterAppearTime");
            }
        }

        public DateTime critterResetTime
        {
            get
            {
                return GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.MinValue), "critterResetTime").ToDateTime();
            }

            set
            {
                SetProperty(new SerializableDateTime(value), "critterResetTime");
            }
        }

        public string currentCritterName
        {
            get
            {
                return GetProperty<string>(string.Empty, "currentCritter");
            }

            set
            {
                SetProperty(value, "currentCritter");
            }
        }

        public int critterCollectsSinceReset
        {
            get
            {
                return GetProperty<int>(0, "critterCollectsSinceReset");
            }

            set
            {
                SetProperty(value, "critterCollectsSinceReset");
            }
        }

        public int critterVideoAdDeclineAtCollectIndex
        {
            get
            {
                return GetProperty<int>(-1, "critterVideoAdDeclineAtCollectIndex");
            }

            set
            {
                SetProperty(value, "critterVideoAdDeclineAtCollectIndex");
            }
        }

        #endregion

        #region Video Ad Properties

        public void AddVideoAdRecord(VideoAdRecord videoAdRecord)
        {
            // Replaces existing record with updated data
            SetProperty(videoAdRecord, videoAdRecord.type);
        }

        public VideoAdRecord GetVideoAdRecord(VideoAdType videoAdType)
        {
            // Note One of the video ad records may be missing, so we ensure one is always there
            var videoAdRecord = GetProperty<VideoAdRecord>(() => new VideoAdRecord(), videoAdType.ToString());
            // The type is reassigned on every read because a newly created default record has no
            // type set, and AddVideoAdRecord relies on it as the key.
            videoAdRecord.type = videoAdType.ToString();
            return videoAdRecord;
        }

        public void ClearVideoAdData()
        {
            // Note We keep critter video ad data, as that should persist
            RemoveProperty(VideoAdType.EpsMultiplierVideoAd.ToString());
            RemoveProperty(VideoAdType.FreeCrateVideoAd.ToString());
            RemoveProperty(VideoAdType.GrowDurationMultiplierVideoAd.ToString());
        }

        #endregion

        #region Visit Promo Properties

        public bool isPromoActivePeriod
        {
            get
            {
                // Defaults to true, so a save with no stored value starts in the active promo
                // period.
                return GetProperty<bool>(true, "displayingCurrentPromo");
            }

            set
            {
                SetProperty(value, "displayingCurrentPromo");
            }
        }

        public bool isPromoCooldownPeriod
        {
            get
            {
                // Active and cooldown are the only two states; there is no stored cooldown flag.
                return !this.isPromoActivePeriod;
            }
        }

        public string currentPromoId
        {
            get
            {
                return GetProperty<string>(string.Empty, "currentPromoId");
            }

            set
            {
                SetProperty(value, "currentPromoId");
            }
        }

        public DateTime promoPeriodEndTime
        {
            get
            {
                return GetProperty<SerializableDateTime>(new SerializableDateTime(DateTime.MinValue), "currentPromoEndTime").ToDateTime();
            }

            set
            {
                SetProperty(new SerializableDateTime(value), "currentPromoEndTime");
            }
        }

        #endregion

        #region Audio Properties

        public bool musicMuted
        {
            get
            {
                // Music defaults to muted while sound effects default to on.
                return GetProperty<bool>(true, "musicMuted");
            }

            set
            {
                SetProperty(value, "musicMuted");
            }
        }

        public bool sfxMuted
        {
            get
            {
                return GetProperty<bool>(false, "sfxMuted");
            }

            set
            {
                SetProperty(value, "sfxMuted");
            }
        }

        #endregion

        #region CrateGoal Tracking Properties

        /// <summary>
        /// Tracked only in memory, not in the save; it stays null until UpdateCrateGoalTracking
        /// runs, and while null no goal detection in HandleAscensionLevelProgress fires.
        /// </summary>
        private int? _currentCrateGoalIndex;

        public void ResetAscensionLevelProgress()
        {
            // Reset level progress 
            this.isCrateGoalReached = false;
            // Setting this before UpdateCrateGoalTracking matters, because
            // HandleAscensionLevelProgress only writes invested cash on a final goal while this is
            // true.
            this.isDickTricked = true;
            // Ensure we setup the invested cash properly for a possible cash goal
            this.UpdateCrateGoalTracking();
        }

        public void TrickDick()
        {
            ResetAscensionLevelProgress();
        }

        public bool isCrateGoalReached
        {
            get
            {
                return GetProperty<bool>(false, "isCrateGoalReached");
            }

            set
            {
                SetPropertyAndNotify(value, "isCrateGoalReached");
            }
        }

        public bool isDickTricked
        {
            get
            {
                // Defaults to true, so a new save behaves as if the trick has already happened.
                return GetProperty<bool>(true, "isDickTricked");
            }

            set
            {
                SetPropertyAndNotify(value, "isDickTricked");
            }
        }

        public bool isTrickDickMoment(CrateGoalData crateGoalData = null)
        {
            if (crateGoalData == null)
            {
                // Reads through the game manager's user data rather than this instance, so the
                // result follows the active save even when called on another UserData.
                var ascensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
                crateGoalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
            }

            // Only a final goal or a level with no goal index can be the moment; it is the moment
            // only while isDickTricked is false.
            return (crateGoalData.isCurrentGoalFinal || crateGoalData.currentGoalIndex == null)
                ? !CdGameManager.Instance.userData.isDickTricked
                : false;
        }

        public bool isGoldCrateUnlocked(CrateGoalData crateGoalData = null)
        {
            if (crateGoalData == null)
            {
                var ascensionLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
                crateGoalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
            }

            // Unlocked when the level has no goal index or the index is -1.
            return (crateGoalData.currentGoalIndex == null || (crateGoalData.currentGoalIndex == -1));
        }
        #endregion

        public void UpdateCrateGoalTracking()
        {
            // Retrieve current ascension level data
            var ascensionLevel = (int)wallet.GetAmount(CurrencyType.AscensionLevel);
            var currentGoalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);
            // First update our current goal index tracken (useful when crate goal moment occurs)
            _currentCrateGoalIndex = currentGoalData.currentGoalIndex;
            // Ensure we handle ascension level progress to avoid odd-case gameplay experiences
            HandleAscensionLevelProgress();
        }

        /// <summary>
        /// Handles the ascension level progress by comparing the current goal of the user ascension level with
        /// the previous value that was tracked (which will shed light on whether level goal has been reached)
        /// It also handles progress when we are in the destination scene for the specific goal of the type of 
        /// investment cash.
        /// </summary>
        public void HandleAscensionLevelProgress(float amount = 0f)
        {
            var currentCash = wallet.GetAmount(CurrencyType.InvestedCash);
            // With the default amount of 0 this simply rewrites the current invested cash.
            var newCash = currentCash + amount;

            // Retrieve current ascension level data
            var ascensionLevel = (int)wallet.GetAmount(CurrencyType.AscensionLevel);
            var currentGoalData = CdDatabaseDataProvider.Instance.LevelProgression.GetCrateGoalByLevel(ascensionLevel);

            // On a final goal the invested cash is frozen unless the trick has happened, so adding
            // cash there has no effect.
            if (!currentGoalData.isCurrentGoalFinal || isDickTricked)
            {
                // Setting this is needed for some initial flows, 
                // however we don't do it it the dick is trick'd
                wallet.SetAmount(CurrencyType.InvestedCash, newCash, null);
            }

            // Both indices must be known and the tracked one must trail the current one; e.g.
            // tracked 1 and current 3 means goals were passed since the last update.
            if (!isCrateGoalReached && _currentCrateGoalIndex != null
                && currentGoalData.currentGoalIndex != null && _currentCrateGoalIndex.Value < currentGoalData.currentGoalIndex.Value)
            {
                // Our tracked goal is behind the current goal, which means we need to
                // retroactively detect whether we reached some goals
                if (currentGoalData.isCurrentGoalFinal)
                {
                    isCrateGoalReached = true;
                    isDickTricked = false;
                    wallet.SetAmount(CurrencyType.InvestedCash, newCash, null);
                }
                else
                {
                    // Ensure our tracking mechanism becomes aware of the new goal index, 
                    UpdateCrateGoalTracking();
                }
            }
            else if (!isCrateGoalReached && isDickTricked && _currentCrateGoalIndex != null)
            {
                // If we are in this scenario, it means that the user has trick'ed dick
                // and the goals are being tied to investing cash.
                // We detect goal reach by looking at the nb of goals between current goal index
                // and nb goals.
                if (currentGoalData.currentGoalIndex == null && ((currentGoalData.NbGoals - _currentCrateGoalIndex) >= 2))
                {
                    isCrateGoalReached = true;
                    isDickTricked = false;
                    wallet.SetAmount(CurrencyType.InvestedCash, newCash, null);
                }
            }
        }

        #endregion

        #region IMentorUserData Methods

        public void LoadInitialDataSet(InitialUserData initialUserData)
        {
            // The leveling currencies are set without mentor info, so only soft and premium
            // currency carry a reporting record.
            SetCurrencyAmount(CurrencyType.PlayerLevel, initialUserData.StartPlayerLevel, null);
            SetCurrencyAmount(CurrencyType.AscensionLevel, initialUserData.StartAscensionLevel, null);
            SetCurrencyAmount(CurrencyType.Game, initialUserData.StartGameCurrency, null);

            MentorInfo mentorInfo = new MentorInfo();
            mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Soft);
            mentorInfo.amount = initialUserData.StartSoftCurrency;
            mentorInfo.source = "initial";
            SetCurrencyAmount(CurrencyType.Soft, initialUserData.StartSoftCurrency, mentorInfo);

            mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Premium);
            mentorInfo.amount = initialUserData.StartPremiumCurrency;
            SetCurrencyAmount(CurrencyType.Premium, initialUserData.StartPremiumCurrency, mentorInfo);

            SetCurrencyAmount(CurrencyType.Ascension, 0, null);
            SetCurrencyAmount(CurrencyType.PlayerXp, 0, null);

            // Invested cash starts at zero because HandleAscensionLevelProgress adds onto the
            // stored amount.
            SetCurrencyAmount(CurrencyType.InvestedCash, 0, null);
        }

        #endregion

        #region Auto Save

        private bool _isSaveSuspended = false;

        public UserData()
        {
            // The timers start on the main thread because they are Unity coroutines using
            // WaitForSeconds; every instance starts its own pair, and nothing here stops them.
            ThreadUtility.QueueOnMainThread(() => {
                SoltaVex.ThirdParty.TaskManager.TaskManager.CreateTask(LocalSaveTimer()).Start();
                SoltaVex.ThirdParty.TaskManager.TaskManager.CreateTask(RemoteSaveTimer()).Start();
            });
        }

        /// <summary>
        /// Suspend all of the auto save calls.
        /// </summary>
        public void SuspendAutoSave()
        {
            // Only skips saves on the next ticks; a save already started still completes.
            _isSaveSuspended = true;
        }

        /// <summary>
        /// Resume all of the auto save calls.
        /// </summary>
        public void ResumeAutoSave()
        {
            _isSaveSuspended = false;
        }

        private IEnumerator LocalSaveTimer()
        {
            while (true)
            {
                // The frequency is read on every loop, so changing it in the game manager takes
                // effect after the current wait.
                yield return new WaitForSeconds(CdGameManager.Instance.localSaveFrequencyInSeconds);
                if (!_isSaveSuspended)
                {
                    GenericStore.instance.SaveAsync((error) =>
                    {
                        if (error != null)
                        {
                            // Local save failures log as errors, while remote failures below only
                            // log warnings.
                            Debug.LogError(error.message);
                        }
                        else
                        {
                            Debug.Log("User data saved locally.");
                        }
                    },
                    StoreServiceType.Local);
                }
            }
        }

        private IEnumerator RemoteSaveTimer()
        {
            while (true)
            {
                yield return new WaitForSeconds(CdGameManager.Instance.remoteSaveFrequencyInSeconds);
                if (!_isSaveSuspended)
                {
                    GenericStore.instance.SaveAsync((error) =>
                    {
                        if (error != null)
                        {
                            Debug.LogWarning(error.message);
                        }
                        else
                        {
                            Debug.Log("User data saved remotely.");
                        }
                    },
                    StoreServiceType.Remote);
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the property and notifies.
        /// </summary>
        /// <typeparam name="T">
        /// The type to set and determine if changed.
        /// </typeparam>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="propertyName">
        /// Name of the property.
        /// </param>
        /// <returns>
        /// <c>true</c> if the property was set; otherwise <c>false</c>.
        /// </returns>
        private bool SetPropertyAndNotify<T>(T value, string propertyName)
        {
            // Listeners are notified only when SetProperty reports a change, so setting the same
            // value again raises no event.
            if (SetProperty<T>(value, propertyName))
            {
                InvokePropertyChanged(propertyName);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void InvokePropertyChanged(string propertyName)
        {
            // Copying to a local first would avoid a race if a listener unsubscribes on another
            // thread; here the field is read twice.
            if (onPropertyChanged != null)
            {
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region GetUserStats

        /// <summary>
        /// Gets a hashtable of user statistics.
        /// </summary>
        /// <returns>
        /// A Hashtable.
        /// </returns>

        public Hashtable GetUserStats()
        {
            return new Hashtable
            {
                { "id", (PlayerID.GetPlayerID()) },
                { "level", GetCurrencyAmount(CurrencyType.AscensionLevel) },
            };
        }

        #endregion
    }
}
