/*
 * Runs the game's start-up and holds the session-wide game state: user data, the plant
 * controllers, the cards open to the player by rarity, the store cards and the tutorial. Start
 * launches the data manager's loading coroutine and WaitForInitCompletion, while settings, the
 * backend session and the store load come in through a chain of callbacks that ends with
 * isUserDataLoaded. Once the scene, the data manager and the user data are all ready,
 * WaitForInitCompletion checks levels and currencies, builds one plant controller per deck slot,
 * and initializes the managers in a fixed order. Only then does it raise isInitialized and
 * onInitialized and choose between the tutorial and normal play. After that, Update draws store
 * cards and stacks free crates on their timers, and Ascend resets a run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElriNix;
using System;
using SoltaVex.GenericStore;
using SoltaVex.PlotPoints;
using SoltaVex.Services.Mentor;
using SoltaVex.Core;


namespace QuestForBuds 
{
    public class CdGameManager : EtSingletonComponent<CdGameManager>
    {
        #region INSPECTOR_FIELDS

        /// <summary>
        /// Seed values that SetupInitialUserData copies into a new or reset profile. The same asset
        /// supplies the starting game currency for Ascend and the tutorial sequences.
        /// </summary>
        [SerializeField]
        private InitialUserData _initUserData;

        /// <summary>
        /// Optional lookup that scales the starting game currency in Ascend, keyed by the wallet
        /// amount of _levelTypeForMultiplier; when it is null, no scaling is applied.
        /// </summary>
        [SerializeField]
        protected LevelBasedMultiplierForCurrencyItems _levelBasedMultipliersForStartingBuds;

        [SerializeField]
        private CurrencyType _levelTypeForMultiplier = CurrencyType.AscensionLevel;

        [SerializeField]
        private Color[] _colorsCategory;

        [SerializeField]
        private int _localSaveFrequencyInSeconds = 5;

        [SerializeField]
        private int _remoteSaveFrequencyInSeconds = 30;

        [SerializeField]
        private CardData[] _firstCards;

        [SerializeField]
        private GameObject _plantControllerPrefab;

        /// <summary>
        /// Scales each point of Ascension currency in AscensionPowerMultiplier.
        /// </summary>
        [SerializeField]
        private float _ascensionPowerBase = 1.0f;

        /// <summary>
        /// Defaults to a constant 1, so AscensionPowerMultiplier is unchanged until another object
        /// assigns a new function through AscensionPowerMutliplier.
        /// </summary>
        protected EtSafeFunc<float> _ascensionPowerMultiplier = new EtSafeFunc<float>(1f);

        /// <summary>
        /// Per-currency multiplier hook, also 1 by default; it can be swapped through
        /// GetCurrencyMultiplier.
        /// </summary>
        protected EtSafeFunc<CurrencyType, float> _getCurrencyMultiplier = new EtSafeFunc<CurrencyType, float>(1f);

        /// <summary>
        /// Crate whose per-level Ascension rewards give CheckPuffPuffMinAmounts the floor for the
        /// player's Ascension currency; if unset, that check is skipped.
        /// </summary>
        [SerializeField]
        private CdCrateData _woodenCrate;

        [SerializeField]
        private PluginManager _pluginManager;

        [SerializeField]
        private NotificationManager _notificationManager;

        /// <summary>
        /// Holds one controller per DeckSlot value, added in enum order in WaitForInitCompletion;
        /// UnlockPot and the reward split rely on this list.
        /// </summary>
        private List<PlantController> _plantControllerList = new List<PlantController>();

        [SerializeField]
        private double _minutesToRefreshStore = 60.0;

        /// <summary>
        /// Cap on stacked free crates; Update stops adding crates once
        /// userData.stackedFreeCratesCount reaches it.
        /// </summary>
        [SerializeField]
        private int _maxStacked = 2;

        [SerializeField]
        private double _minutesToAcquireFreeCrate = 120.0;

        #endregion

        /// <summary>
        /// Number of store slots. DrawNewStoreCards ties slot i to the rarity whose value is i, so
        /// it also bounds which rarities the store draws from.
        /// </summary>
        private static int _CARDS_IN_SHOP_COUNT = 3;

        /// <summary>
        /// Pending threshold breakpoint: -1 or 0 means nothing to show; a positive value is a
        /// 1-based index into the breakpoint collection, read once by ShowOverallThresholdPopup.
        /// </summary>
        private int _breakpoint;

        public DateTime lastSessionLatestPlantHarvest;

        /// <summary>
        /// One list per defined rarity, indexed by the rarity's integer value; lists only grow
        /// until CreateAvailableCardsCollection rebuilds them.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<CardData>> _availableCards = new System.Collections.Generic.List<System.Collections.Generic.List<CardData>>();

        /// <summary>
        /// Name of the tutorial sequence on screen, used to label the quest-end event when that
        /// sequence finishes.
        /// </summary>
        private string _currentTutorialName = string.Empty;

        #region PROPERTY_LEVEL

        public static int CARDS_IN_SHOP_COUNT { get { return _CARDS_IN_SHOP_COUNT; } }
        #endregion PROPERTY_INIT_DATA

        #region PROPERTY_TESTING_UI

        public InitialUserData initialUserData
        {
            get { return _initUserData; }

        }

        public int localSaveFrequencyInSeconds
        {
            get { return _localSaveFrequencyInSeconds; }
        }

        public int remoteSaveFrequencyInSeconds
        {
            get { return _remoteSaveFrequencyInSeconds; }
        }

        public Color[] ColorsCategory
        {
            get { return _colorsCategory; }
        }


        #endregion PROPERTY_TESTING_UI


        #region PROPERTY_MULTIPLIERS

        public EtSafeFunc<float> AscensionPowerMutliplier
        {
            get { return _ascensionPowerMultiplier; }
            set { _ascensionPowerMultiplier = value; }
        }

        public EtSafeFunc<CurrencyType, float> GetCurrencyMultiplier
        {
            get { return _getCurrencyMultiplier; }
            set { _getCurrencyMultiplier = value; }
        }

        /// <summary>
        /// Result is 1 + ascension * hook * base, so with 10 Ascension, a hook of 1 and a base of
        /// 0.1 it gives 1 + 10 * 1 * 0.1 = 2.0; with no Ascension it is always 1.
        /// </summary>
        public float AscensionPowerMultiplier
        { 
            get
            {                
                // Reads through the singleton Instance, not this object, so the value comes from
                // the live manager's user data.
                float ascensionPower = Instance.userData.GetCurrencyAmount(CurrencyType.Ascension) * AscensionPowerMutliplier.Invoke();
                return 1.0f + ascensionPower * _ascensionPowerBase;
            }                       
        }

        public System.Collections.Generic.IEnumerable<PlantController> plantControllers
        {
            get { return _plantControllerList; }
        }

        public double minutesToRefreshStore
        {
            get { return _minutesToRefreshStore; }
        }

        public int stackedFreeCratesLimit
        {
            get{ return _maxStacked;}
        }

        public double minutesToAcquireFreeCrate
        {
            get{ return _minutesToAcquireFreeCrate;}
        }

        #endregion PROPERTY_MULTIPLIERS

        #region PROPERTY_INITIALIZATION

        //we want a delay between the initialization of the game manager and the creation of the plant controllers
        //because the initialization process can be tedious and screens might not be ready to configure
        public bool isInitialized
        { 
            get;
            protected set;
        }

        //allow external object to detect game manager initialization
        public event Action onInitialized;

        //we need to wait until the screen manager is ready until we can remove the loading screen
        public bool isSceneLoaded
        {
            get;
            set;
        }

        //allow external object to detect when the userdata is loaded
        public bool isUserDataLoaded
        {
            get;
            protected set;
        }

        //are we ascending?
        public bool isAscending
        {
            get;
            protected set;
        }

        //list of cards organized by rarety
        public System.Collections.Generic.List<System.Collections.Generic.List<CardData>> availableCards
        {
            get { return _availableCards; }
        }

        public UserData userData
        {
            get;
            private set;
        }

        //cumulated xp required from previous player levels
        public int requiredXpForPreviousLevels
        {
            // Cumulative XP of every level below the current one; set by
            // CheckPlayerLevelConsistency and raised by UpdatePlayerLevel as levels are gained, so
            // current XP minus this is the progress inside the current level.
            get;
            private set;
        }


        //value of the game currency when the game was last shut down
        public float lastSessionGameCurrencyValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Lowest progression among plants that have data, or 0 when none have any; refreshed when
        /// invested cash changes.
        /// </summary>
        public int minPlantProgression
        {
            get;
            private set;
        }



        #endregion PROPERTY_INITIALIZATION

        /// <summary>
        /// Registers the local store service before the remote one and clears the state flags
        /// before any start-up coroutine runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            GenericStore.instance.AddStoreService(new LocalStoreService());
            GenericStore.instance.AddStoreService(new RemoteStoreService());

            isInitialized = false;
            isUserDataLoaded = false;
            isAscending = false;
        }

        /// <summary>
        /// Sets up error reporting first, then subscribes to the data manager before starting its
        /// loader, so neither event can fire before it has a handler.
        /// </summary>
        private void Start()
        {
            // initialize error reporting
            _pluginManager.InitializeErrorReporting();
            
            if (Debug.isDebugBuild)
            {
                SRDebug.Init();
            }

            Singleton<DataManager>.Instance.onSettingsLoaded += this.HandleSettingsLoaded;
            Singleton<DataManager>.Instance.onInitialized += this.HandleDataManagerInitialized;

            // Loading and WaitForInitCompletion run side by side; the second only polls flags and
            // does no work until the loading chain has raised them.
            StartCoroutine(Singleton<DataManager>.Instance.LoadDataAndServicesAsync());

            StartCoroutine(WaitForInitCompletion());
        }

        /// <summary>
        /// First link in the loading chain: settings loaded, then a backend session, then the
        /// generic store, then the user data.
        /// </summary>
        private void HandleSettingsLoaded()
        {
            BackendManager.instance.StartSession(HandleSessionKeyReceived);
        }

        void HandleSessionKeyReceived()
        {
            GenericStore.instance.Initialize();

            GenericStore.instance.LoadAsync(HandleUserDataLoaded);
        }

        /// <summary>
        /// Runs after the store's load attempt, whether it succeeded or not.
        /// </summary>
        void HandleUserDataLoaded(GSError error)
        {
            // Fetches the user data under its storage key, passing a factory that builds a new
            // UserData, so userData is set even when loading failed.
            userData = GenericStore.instance.Get<UserData>(() => new UserData(), "userdata");

            if (error != null)
            {
                Debug.LogError(error.message);

                string errorMessage = "We could not load your saved data....\n...we had to clear it up!";

                var popup = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true);

                // SetUserDataLoaded is passed to the dialog as a callback, so after a load error
                // isUserDataLoaded is raised only once the dialog calls it, and
                // WaitForInitCompletion stays blocked until then.
                popup.Initialize("Sorry", errorMessage, null, SetUserDataLoaded, true, false, null, null, "ButtonTapped", "CloseButton");
            }
            else
            {
                SetUserDataLoaded();
            }
        }

        /// <summary>
        /// Raising this flag releases WaitForInitCompletion's second wait loop.
        /// </summary>
        void SetUserDataLoaded()
        {
            isUserDataLoaded = true;

            Debug.Log("User data loaded.");
            Debug.Log("User data version is " + userData.clientVersion);
            Debug.Log("App version is " + TrackedBundleVersion.Current.version);
        }

        /// <summary>
        /// Unsubscribes itself; the manager's own readiness is then read from
        /// DataManager.isInitialized in WaitForInitCompletion.
        /// </summary>
        void HandleDataManagerInitialized()
        {
            Singleton<DataManager>.Instance.onInitialized -= HandleDataManagerInitialized;
        }

        /// <summary>
        /// Waits for isSceneLoaded, which other code sets; WaitForInitCompletion has already waited
        /// for it, so by then the loop exits at once.
        /// </summary>
        private IEnumerator InitializeScreenManagerAsync()
        {
            // wait for the scene to be completely loaded before initializing the screen manager
            while (!CdGameManager.Instance.isSceneLoaded)
            {
                yield return null;
            }

            ScreenManager.Instance.Initialize();
        }

        /// <summary>
        /// Empties the stored user data and writes it at once, so the cleared state is on disk
        /// before the caller quits.
        /// </summary>
        void ResetUserData()
        {
            userData.data.Clear();

            GenericStore.instance.SetDirty(userData);
            GenericStore.instance.SaveSync();
        }

        public void ForcedQuit()
        {
            Application.Quit();
        }

        public void ResetUserDataAndQuit()
        {
            ResetUserData();
            ForcedQuit();
        }

        #region INITIALIZATION

        

        /// <summary>
        /// Builds a fresh profile and saves it; it runs from WaitForInitCompletion only for a new
        /// install or a reset, after the plant controllers exist and before CardManager is
        /// initialized.
        /// </summary>
        private void SetupInitialUserData(bool newInstall = false)
        {
            userData.LoadInitialDataSet(initialUserData);

            // The card lists must exist before DrawNewStoreCards, because the store draw picks
            // from them.
            CreateAvailableCardsCollection();
            CdGameManager.Instance.DrawNewStoreCards();

            //apply new timer for Crates
            userData.lastFreeCrate = userData.lastFreeCrate.AddMinutes(-CdGameManager.Instance.minutesToAcquireFreeCrate);

            //setup first cards
            foreach(var card in _firstCards)
            {
                CdGameManager.Instance.userData.ownedCards.FirstTimeUnlock(card.name);
            }

            //setup Grow Op
            CdGameManager.instance.userData.growop.SetCharacter("Floyd");

            // setup the first growOp deck
            Deck initialDeck = CardManager.instance.SelectDeckFromCurrentRules();
            // Slots are filled only when the rules yield a complete deck. Each slot gets its
            // card's strain name, and only Slot1 starts unlocked; UnlockPot opens the others
            // later.
            if (initialDeck != null && initialDeck.IsDeckComplete())
            {
                foreach (DeckSlot value in System.Enum.GetValues(typeof(DeckSlot)))
                {
                    CardData card = initialDeck.GetCard(value);
                    if (card != null)
                    {
                        CdGameManager.Instance.userData.PlantBySlot(value).strainCardName = card.name;
                        CdGameManager.Instance.userData.PlantBySlot(value).isUnlock = value == DeckSlot.Slot1;
                    }
                }
            }

            // Sends the install event and clears the flag here, so a later session does not take
            // the new-install path again.
            if (newInstall)
            {
                _pluginManager.mentorPlugin.SendNewInstallEvent();
                CdGameManager.Instance.userData.newInstall = false;
            }

            // Reset profiles get the reset flag cleared, an optional restore of Premium currency
            // from the player's ID and a welcome dialog. The image dialog with the credited amount
            // appears only when that restored amount is not zero.
            if (userData.userDataReset)
            {
                userData.userDataReset = false;

                int restoredGems = 0;
                if (initialUserData.restoreGemsManager != null)
                {
                    restoredGems = initialUserData.restoreGemsManager.RestoredGems(PlayerID.GetPlayerID());

                    var mentorInfo = new MentorInfo();
                    mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Premium);
                    mentorInfo.amount = restoredGems;
                    mentorInfo.source = "restoredPurchases";

                    userData.wallet.AddAmount(CurrencyType.Premium, restoredGems, mentorInfo);
                }

                if (restoredGems == 0)
                {
                    string message = "Hello there farmer!\n\nWe are excited to bring you whole new game dynamics and content.\n\nHave fun!";

                    var dialog = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true);

                    dialog.Initialize("Game Update!", message, null, null, true, false, "Let's go!", null, "ButtonTapped", "CloseButton");
                }
                else
                {
                    string messageWithGems = "Hello there farmer!\n\nWe are excited to bring you whole new game dynamics and content.\nAs you already made in-game purchases, we credited you <b>" + restoredGems.ToString() + "</b> gems!\n\nHave fun!";

                    var dialog = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true);

                    dialog.Initialize("Game Update!", messageWithGems, null, null, true, false, "Let's go!", null, "ButtonTapped", "CloseButton");
                }
            }

            // Saves at once so the setup and cleared flags persist even if the session ends soon
            // after.
            GenericStore.instance.SetDirty(CdGameManager.instance.userData);
            GenericStore.instance.SaveSync();
        }

        /// <summary>
        /// Connectivity callback that works in two steps: the first connected heartbeat starts the
        /// geolocation lookup, and a later connected heartbeat sends the location details once the
        /// search has finished. After sending, it marks the user as reported and unsubscribes.
        /// Heartbeats that report no connection do nothing.
        /// </summary>
        private void OnConnectivityHeartbeatHandler(bool connected)
        {
            if (connected)
            {
                if (!_playerLocationLookupRequested)
                {
                    StartCoroutine(PlayerLocationHelper.RunGeolocationSearch());
                    _playerLocationLookupRequested = true;
                }
                else if (PlayerLocationHelper.searchCompleted && !userData.userDetailsReported)
                {
                    var userDetailsEvent = new UserDetailsEvent(string.Empty, string.Empty);
                    userDetailsEvent.SetPlayerDetails(PlayerLocationHelper.country, PlayerLocationHelper.region, PlayerLocationHelper.city, PlayerLocationHelper.ip);

                    Mentor.Instance.SendEvent(userDetailsEvent);

                    userData.userDetailsReported = true;
                    ConnectionTester.OnConnectionStatusUpdate -= OnConnectivityHeartbeatHandler;
                }
            }
        }
        /// <summary>
        /// Not saved, so the lookup can run again in each session until the details have been
        /// reported.
        /// </summary>
        private bool _playerLocationLookupRequested;

        /// <summary>
        /// Main start-up coroutine. The steps below run in dependency order: level checks before
        /// the card lists (they read player level), controllers before they are initialized,
        /// CardManager before the controllers, and the screen manager before isInitialized is
        /// raised.
        /// </summary>
        private IEnumerator WaitForInitCompletion()
        {
            while (!ElriNix.EtSingletonComponent<CdGameManager>.Instance.isSceneLoaded) { yield return null; }

            while (!Singleton<DataManager>.Instance.isInitialized || !isUserDataLoaded) { yield return null; };

            // Only subscribes while the details are still unreported; the handler removes itself
            // after sending them.
            if (!userData.userDetailsReported)
            {
                SoltaVex.Core.ConnectionTester.OnConnectionStatusUpdate += OnConnectivityHeartbeatHandler;
            }


            lastSessionLatestPlantHarvest = DateTime.MinValue;
            // Keeps the game currency as it was at load time, before any of this session's
            // changes.
            lastSessionGameCurrencyValue = userData.wallet.GetAmount(CurrencyType.Game);

            // Levels are fixed and requiredXpForPreviousLevels is set before the XP listener is
            // attached, because UpdatePlayerLevel relies on that value.
            CheckPlayerLevelConsistency();
            userData.wallet.onPlayerXpChanged += UpdatePlayerLevel;
            userData.wallet.onInvestedCashChanged += UpdateMinPlantProgressionLevel;
            

            _pluginManager.Initialize();
            _notificationManager.Initialize();


            // Logs the keys of every loaded card type other than Undefined; this loop only writes
            // to the log.
            foreach (var cardType in System.Enum.GetValues(typeof(CardType)))
            {
                if ((CardType)cardType != CardType.Undefined)
                {
                    var list = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards((CardType)cardType);

                    if (list != null)
                    {
                        string keysList = "Loaded " + cardType.ToString() + " from database: ";
                        foreach (var key in list.Keys)
                        {
                            keysList += key + " / ";
                        }
                        Debug.Log(keysList);
                    }
                }
            }

            // Creates one controller per DeckSlot value. They are given their slots only after the
            // user data and the card manager are ready.
            for (int i = 0; i < System.Enum.GetValues(typeof(DeckSlot)).Length; i++)
            {
                GameObject controllerObject = GameObject.Instantiate(_plantControllerPrefab);
                PlantController plantController = controllerObject.GetComponent<PlantController>();
                _plantControllerList.Add(plantController);
            }
            
            // newInstall is passed on so SetupInitialUserData can send the install event; a reset
            // alone rebuilds the profile without it.
            if (CdGameManager.Instance.userData.newInstall || CdGameManager.Instance.userData.userDataReset)
            {
              
                SetupInitialUserData(CdGameManager.Instance.userData.newInstall);
            }
            else
            {
               
                // Existing profiles only need the card lists rebuilt from the current player
                // level.
                CreateAvailableCardsCollection();
            }

            //initialize card manager
            CardManager.Instance.Initialize();

            //update crate goal tracking
            userData.UpdateCrateGoalTracking();
            
            DeckSlot slot = DeckSlot.Slot1;
            // Slots are given in enum order starting at Slot1, one controller each (Next wraps
            // after the last slot, so the loop ends with the controllers).
            foreach (var plantController in plantControllers)
            {
                plantController.Initialize(slot);
                DeckSlot? nextSlot = EtEnumUtility.Next<DeckSlot>(slot);
                if (nextSlot != null)
                {
                    slot = nextSlot.Value;
                }
                else
                {
                    break;
                }

            }

            CardManager.Instance.RefreshAvailableTrimmers();

            // Called once by hand now that controllers have plant data; after this it runs on
            // invested-cash changes.
            UpdateMinPlantProgressionLevel(0);

            QuestManager.Instance.Initialize();

            StartCoroutine(InitializeScreenManagerAsync());

            // The screen manager coroutine started above initializes it; this waits until it
            // reports ready before the game counts as initialized.
            while (!ScreenManager.Instance.isInitialized) { yield return null; }
            
            // Update does nothing until this flag is set, so store and crate timers start only
            // after a full start-up.
            isInitialized = true;

            if (onInitialized != null)
            {
                onInitialized();
            }

            ForceDataRefreshForPlantViewers();

            // moved from the loading screen's OnCompleteInitialLoading
            ScreenManager.Instance.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.None);
            CdIdleCollectionManager.Instance.BeginTick();

            // Feeds the current XP through the level-up path, so XP earned beyond the current
            // level is turned into levels and the card lists are refreshed.
            UpdatePlayerLevel(userData.wallet.GetAmount(CurrencyType.PlayerXp));

            // One-shot check stored in the profile; after the first run it is marked and skipped
            // in later sessions.
            if (!userData.isOneShotActionAlreadyProcessed("minPuffPuffChecked"))
            {
                CheckPuffPuffMinAmounts();
            }

            InitializeSoundsAndMusic();

            // A finished tutorial goes straight to critters and waiting credits; otherwise the
            // terms dialog is shown, its acceptance event is sent, and the tutorial chain starts.
            if (isTutorialComplete)
            {
                CritterManager.Instance.Initialize();
                CreditsManager.instance.GiveWaitingCreditsIfAny();
            }
            else
            {
                ScreenManager.Instance.ShowDialogSync<TermOfServiceDialog>("Prefabs/PopUps/Term Of Service Dialog", true);

                var tosConfirmEvent = new ActionEvent("tosAccepted", "customerTap");
                Mentor.Instance.SendEvent(tosConfirmEvent);

                ProcessTutorial();
            }

            yield break;
        }

        /// <summary>
        /// Raises Ascension currency to a floor: the sum of the wooden crate's Ascension rewards
        /// for every level below the current ascension level. At level 4 with rewards of 5, 10 and
        /// 15 for levels 1 to 3, the floor is 30; a player holding 20 is set to 30 and the event
        /// records 10. A player at or below level 1 has a floor of 0.
        /// </summary>
        void CheckPuffPuffMinAmounts()
        {
            // Returns before the action is marked processed, so a missing crate means the check
            // runs again next session.
            if (_woodenCrate == null) return;

            float minAmount = 0;

            int currentLevel = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
            for (int level = 1; level < currentLevel; level++)
            {
                var items = _woodenCrate.GetRewardItems(level);
                int puffLevel = 0;
                foreach (var item in items)
                {
                    CdCurrencyItem cItem = item as CdCurrencyItem;
                    if(cItem != null && cItem.CurrencyType == CurrencyType.Ascension)
                    {
                        puffLevel = puffLevel+cItem.ComputeAmountGivenToPlayer();
                    }
                }

                minAmount = minAmount + puffLevel;
            }

            float currentAmount =  ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.Ascension);
            if(currentAmount < minAmount)
            {
                MentorInfo mentorInfo = new MentorInfo();
                mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Ascension);
                mentorInfo.amount = minAmount - currentAmount;
                mentorInfo.source = "0.6.1-update";

                ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.SetCurrencyAmount(CurrencyType.Ascension, minAmount, mentorInfo);
            }

            // Marked whether or not currency was raised.
            userData.MarkActionAsProcessed("minPuffPuffChecked");
            Debug.Log("CheckPuffPuffMinAmounts: currentPuffPuff = " + currentAmount + " minPuffPuff = " + minAmount);
        }


        void InitializeSoundsAndMusic()
        {
            AudioManager.instance.PlayMusic("MainBGMusic");

            if (ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.musicMuted)
            {
                AudioManager.instance.MuteMusic();
            }
            else
            {
                AudioManager.instance.UnMuteMusic();
            }


            if (ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.sfxMuted)
            {
                AudioManager.instance.MuteSfx();
            }
            else
            {
                AudioManager.instance.UnMuteSfx();
            }

        }
        #endregion INITIALIZATION

        #region TUTORIAL

        /// <summary>
        /// False only when there is at least one tutorial sequence and the saved index is below
        /// their count; a saved index of -1 therefore counts as not complete.
        /// </summary>
        public bool isTutorialComplete
        {

            get
            {
                if (ElriNix.EtSingletonComponent<CdGameManager>.instance.initialUserData.TutorialSequences != null)
                {
                    int count = ElriNix.EtSingletonComponent<CdGameManager>.instance.initialUserData.TutorialSequences.Length;
                    if (count > 0 && ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial < count)
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// True when the tutorial is incomplete and has started, meaning the saved index is not -1.
        /// </summary>
        bool isTutorialPending()
        {
            if(isTutorialComplete)
            {
                return false;
            }

            return ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial != -1;
        }


        /// <summary>
        /// Callback for a finished sequence. It advances and saves the index before notifying, so
        /// the event reports the new index; finishing sequence 0 reports 1 of the sequence count.
        /// It then calls ProcessTutorial, which shows the next sequence or ends the chain.
        /// </summary>
        void HandleTutorialSequenceCompleted()
        {
            ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial++;
            GenericStore.instance.SetDirty(ElriNix.EtSingletonComponent<CdGameManager>.instance.userData);
            GenericStore.instance.SaveSync();

            // notify mentor
            string questName = !string.IsNullOrEmpty(_currentTutorialName) ? _currentTutorialName : String.Concat("tuto_seq", ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial.ToString());
            var questEndEvent = new QuestEndEvent(questName, "tutorial", ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial, this.initialUserData.TutorialSequences.Length, true);
            Mentor.Instance.SendEvent(questEndEvent);

            ProcessTutorial();
        }

        /// <summary>
        /// Shows the sequence at the saved index, with HandleTutorialSequenceCompleted as its
        /// completion callback, so sequences chain until isTutorialComplete is true and critters
        /// start. A null entry shows nothing and the chain stops there.
        /// </summary>
        void ProcessTutorial()
        {
            if (isTutorialComplete)
            {
                CritterManager.Instance.Initialize();
                return;
            }

            // -1 marks a tutorial that has not started; the first pass moves it to sequence 0.
            if (ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial == -1)
            {
                ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial = 0;
            }

            SoltaVex.PlotPoints.PlotPointSequenceData tutorialSequence = this.initialUserData.TutorialSequences[ElriNix.EtSingletonComponent<CdGameManager>.instance.userData.currentTutorial];

            if (tutorialSequence != null)
            {
                _currentTutorialName = tutorialSequence.name;
                PlotPointDialog.ShowOverlaySequence(tutorialSequence, HandleTutorialSequenceCompleted);
            }
        }

        #endregion

        public void ForceDataRefreshForPlantViewers()
        {
            foreach (var plantController in plantControllers)
            {
                plantController.ForceDataRefreshForViewers();
            }
        }
       
        /// <summary>
        /// Replaces the lists with one empty list per rarity other than Undefined, then fills them
        /// for the current player level.
        /// </summary>
        void CreateAvailableCardsCollection()
        {
            _availableCards = new System.Collections.Generic.List<System.Collections.Generic.List<CardData>>();

            foreach (var rarity in System.Enum.GetValues(typeof(Rarety)))
            {
                if((Rarety)rarity != Rarety.Undefined)
                {
                    _availableCards.Add(new System.Collections.Generic.List<CardData>());
                }
            }

            UpdateAvailableCardsCollection();
        }

        /// <summary>
        /// Adds every card whose UnlockLevel is at or below the player level to the list for its
        /// rarity, skipping cards already present. Cards are never removed, so calling this after a
        /// level-up only adds new ones. It runs at start-up, on level-up and on ascension.
        /// </summary>
        void UpdateAvailableCardsCollection()
        {
            int playerLevel = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerLevel);

            Array cardTypes = System.Enum.GetValues(typeof(CardType));
            for (int i = 0; i < cardTypes.Length;++i )
            {
                CardType type = (CardType)cardTypes.GetValue(i);
                if (type != CardType.Undefined)
                {
                    DataCollection cardCollection = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(type);

                    //search loaded cards by type
                    for (int index = 0; index < cardCollection.Count; ++index)
                    {
                        // Entries that are not CardData are logged with their type and index and
                        // then skipped.
                        CardData data = cardCollection.Values[index] as CardData;

                        if (data != null)
                        {
                            if(playerLevel >= data.UnlockLevel)
                            {
                                //cache data by rarity
                                int rarety = (int)data.Rarety;
                                System.Collections.Generic.List<CardData> rarityList = _availableCards[rarety];

                                //store if not exists
                                if(!rarityList.Contains(data))
                                {
                                    rarityList.Add(data);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("Incorrect entry found in " + type.ToString() + " database, at index #" + index);
                        }
                    }//search for cards by type
                }//type filter
            }//parse type
        }

        /// <summary>
        /// Sums the XP needed for levels 2 up to the saved level and repairs the level or the XP
        /// when they disagree. With level 4 and needs of 100, 200 and 300, totalXp is 600. If the
        /// level 4 need is negative, the loop stops at 4, so level and XP are set to 3 and 300. If
        /// the player holds only 450 XP, the level is set from that XP and the check runs again.
        /// </summary>
        void CheckPlayerLevelConsistency()
        {
            int playerLevel = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerLevel);
            int curXp = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerXp);

            int level = 2;
            int totalXp = 0;
            int expForLevel = 0;

            // get the total xp required to pass to the player's current level
            for (; level <= playerLevel; ++level)
            {
                expForLevel = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.PlayerProgression.GetExperienceRequired(level);

                // A negative need means the progression table has no such level, so the sum stops
                // there.
                if (expForLevel < 0)
                {
                    break;
                }

                totalXp += expForLevel;
            }

            requiredXpForPreviousLevels = totalXp;

            //check level/exp consistency
            if (level != 2 && level - 1 != playerLevel)
            {
                Debug.Log("couldn't get required experience to reach player's current level");
                ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.SetCurrencyAmount(CurrencyType.PlayerLevel, level - 1);
                ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.SetCurrencyAmount(CurrencyType.PlayerXp, requiredXpForPreviousLevels);
                curXp = requiredXpForPreviousLevels;
            }
            else if (curXp < totalXp)
            {
                Debug.Log("player doesn't have enough xp to reach this level");
                ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.SetCurrencyAmount(CurrencyType.PlayerLevel, ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.PlayerProgression.GetLevelFromExperience(curXp));
                // The XP of the previous levels is counted again for the level just set.
                CheckPlayerLevelConsistency();
            }
        }

        /// <summary>
        /// Handles XP changes. Progress inside the level is current XP minus
        /// requiredXpForPreviousLevels; each full step raises the level by one. With 600 below,
        /// 1100 XP and a need of 400, the player reaches level 5 with 1000 below; if level 6 needs
        /// 500, the remaining 100 is not enough and the loop stops.
        /// </summary>
        void UpdatePlayerLevel(float currentXp)
        {
            int playerLevel = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerLevel);
            int requiredXpForLevelUp = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.PlayerProgression.GetExperienceRequired(playerLevel + 1);


            // A need of zero or less means there is no next level; this returns before the card
            // lists are refreshed.
            if (requiredXpForLevelUp <= 0)
            {
                //player level is maxed
                return;
            }

            while (currentXp - requiredXpForPreviousLevels >= requiredXpForLevelUp)
            {
                requiredXpForPreviousLevels += requiredXpForLevelUp;
                playerLevel += 1;
                ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.UpdateCurrencyAmount(CurrencyType.PlayerLevel, 1);



                requiredXpForLevelUp = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.PlayerProgression.GetExperienceRequired(playerLevel + 1);

                //player level is maxed
                if (requiredXpForLevelUp <= 0)
                {
                    break;
                }
            }

            // New levels may unlock cards, so the lists are refreshed after any XP change that
            // passes the max-level check.
            UpdateAvailableCardsCollection();
        }

        /// <summary>
        /// Subscribed to the wallet's invested-cash event, so its float parameter matches that
        /// event; the result only depends on the plants' progression.
        /// </summary>
        void UpdateMinPlantProgressionLevel(float amount=0f)
        {
            int minLevel = int.MaxValue;

            if (plantControllers != null)
            {
                foreach (var controller in plantControllers)
                {
                    if(controller.plantData != null)
                    {
                        if( controller.plantData.progression < minLevel)
                        {
                            minLevel = controller.plantData.progression;
                        }
                    }
                }
            }

            if(minLevel < int.MaxValue)
            {
                minPlantProgression = minLevel;
            }
            else 
            {
                minPlantProgression = 0;
            }
        }

        /// <summary>
        /// Sums the effective EPS of every plant in the deck, taking each plant's progression and
        /// level.
        /// </summary>
        public float GetEffectiveDeckEPS()
        {
            float result = 0;

            foreach (var pc in plantControllers)
            {
                result += pc.plantData.GetEffectiveEps(pc.plantData.progression, pc.levelData.level);
            }

            return result;
        }

        /// <summary>
        /// This returns -1 when no auto-collect plant produces. Otherwise it is the time to reach
        /// the target, padded up to a multiple of twice the longest grow time. For example, with
        /// reqSeconds 130 and a doubled duration of 60, 130 + 50 = 180. A target shorter than the
        /// duration gives reqSeconds + (duration - reqSeconds), which is the duration itself.
        /// </summary>
        public int RequiredDurationInSecondsToReachBudsTarget(float budsAmount)
        {
            int plantGrowSeconds = 0;
            int deckDurationInSeconds = 0;

            float budsPerSecondWithAd = 0;
            float budsPerSecondWithoutAd = 0;

            foreach (var pc in plantControllers)
            {
                if (pc.plantData.hasAutoCollect)
                {
                    // Both rates are summed for auto-collect plants only; the rate without the
                    // flag is used once the ad boost runs out.
                    budsPerSecondWithAd += pc.plantData.GetEffectiveEps(pc.plantData.progression, pc.levelData.level);
                    budsPerSecondWithoutAd += pc.plantData.GetEffectiveEps(pc.plantData.progression, pc.levelData.level, false);

                    // Keeps the longest grow time among auto-collect plants, rounded up to whole
                    // seconds, then doubles it below.
                    plantGrowSeconds = Mathf.CeilToInt(pc.growDurationWithoutVideoAdSpeedUp);

                    if (plantGrowSeconds > deckDurationInSeconds)
                    {
                        deckDurationInSeconds = plantGrowSeconds;
                    }
                }
            }

            deckDurationInSeconds *= 2;

            if (budsPerSecondWithAd == 0 || budsPerSecondWithoutAd == 0)
            {
                return -1;
            }

            
            int reqSeconds = Mathf.CeilToInt(budsAmount / budsPerSecondWithAd);

            // With a boost active and too short, time is split: boosted production for the ad's
            // remaining seconds, then the rest at the normal rate. For 1000 buds at 10/s boosted
            // and 5/s normal with 40 ad seconds, 400 buds come in 40 s, 600 take 120 s more, so
            // reqSeconds is 160.
            if(ElriNix.EtSingletonComponent<VideoAdsManager>.instance.isGrowDurationMultiplierActive)
            {
                TimeSpan adRemainingTime = ElriNix.EtSingletonComponent<VideoAdsManager>.instance.growDurationMultiplierRemainingTime;

                if(adRemainingTime != TimeSpan.MinValue)
                {
                    int adSeconds = (int)adRemainingTime.TotalSeconds;

                    if(reqSeconds > adSeconds)
                    {
                        float budsWithAd = budsPerSecondWithAd * adSeconds;

                        float remainingBuds = budsAmount - budsWithAd;

                        int otherSeconds = Mathf.CeilToInt(remainingBuds / budsPerSecondWithoutAd);

                        reqSeconds = adSeconds + otherSeconds;
                    }
                }

            }


            int padding = 0;
            
            if (reqSeconds >= deckDurationInSeconds)
            {
                // The outer modulo makes an exact multiple pad by 0 instead of a whole period.
                padding = (deckDurationInSeconds - reqSeconds % deckDurationInSeconds) % deckDurationInSeconds;
            }
            else
            {
                padding = deckDurationInSeconds - reqSeconds;
            }

            

            Debug.Log("RequiredDurationInSecondsToReachBudsTarget: reqSeconds=" + reqSeconds + " longestPlants=" + deckDurationInSeconds + " modulo=" + padding);

            return reqSeconds + padding;
        }

        /// <summary>
        /// Runs every frame once initialized: redraws the store when its refresh time passes, and
        /// adds one stacked free crate per elapsed interval while below the stack limit.
        /// </summary>
        void Update()
        {
            if (!isInitialized)
            {
                return;
            }

            if (System.DateTime.Now >= CdGameManager.instance.userData.nextStoreRefresh)
            {
                CdGameManager.instance.DrawNewStoreCards();
                // The refresh time is moved forward after drawing, so the draw happens once per
                // period, not once per frame.
                CdGameManager.instance.userData.UpdateStoreRefresh();
            }

            if(CdGameManager.instance.userData.stackedFreeCratesCount < stackedFreeCratesLimit)
            {
                if (System.DateTime.Now >= CdGameManager.instance.userData.nextFreeCrateTime)
                {
                    CdGameManager.instance.userData.stackedFreeCratesCount++;
                    // Resetting the last-crate time starts the next interval, so at most one crate
                    // is added per interval.
                    CdGameManager.instance.userData.UpdateLastFreeCrate();
                }
            }
        }

        /// <summary>
        /// Starts a new run. In order, it clears invested cash, raises the ascension level, updates
        /// the cards, credits the finished grow op, picks a new character and deck, and resets
        /// plants. It then fires OnAscend while isAscending is still true, so listeners can tell a
        /// reset from normal play. After that it sets the starting game currency and sends an event
        /// listing the crate name and the previous grow op.
        /// </summary>
        public void Ascend(string ascensionCrateName)
        {
            string rewardInfo = ascensionCrateName;

            isAscending = true;

            //update ascension data
            CdGameManager.instance.userData.SetCurrencyAmount(CurrencyType.InvestedCash, 0);
            CdGameManager.instance.userData.UpdateCurrencyAmount(CurrencyType.AscensionLevel, 1);
            CdGameManager.instance.userData.ResetAscensionLevelProgress();
            //update available card collection
            UpdateAvailableCardsCollection();

            //update current growop complete count
            //cache last grow op and update grow op complete count
            string lastGrowOpName = CdGameManager.instance.userData.growop.GetCharacterDataName();
            // Reads the grow op name before the character is changed, so the completed ascension
            // goes to the grow op just finished.
            if (!string.IsNullOrEmpty(lastGrowOpName))
            {
                CdGameManager.instance.userData.growop.UpdateCompletedAscensions(lastGrowOpName, 1);
                rewardInfo = rewardInfo + "," + lastGrowOpName;
            }

            var character = PickCharacterForGrowOp();

            // reset cycle
            if (character != null && !string.IsNullOrEmpty(character.name))
            {
                Debug.Log("Ascend: initialize  grow-op to " + character.name + "'s location.");
                CdGameManager.instance.userData.growop.SetCharacter(character.name);
            }

            ElriNix.EtSingletonComponent<CardManager>.instance.SelectAndSetGrowOpDeck();
            
		    foreach (var plant in plantControllers)
            {
                plant.Reset();
            }

            CardManager.Instance.RefreshAvailableTrimmers();

            EtMessenger.Fire(E_CdEventType.OnAscend.ToString());

            isAscending = false;

            // setup starting game currency
            int currency = initialUserData.StartGameCurrency;
            currency += ((int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.Ascension));
            if(_levelBasedMultipliersForStartingBuds != null)
            {
                var startBudsMultiplierData = _levelBasedMultipliersForStartingBuds.GetMultiplierByLevel((int)instance.userData.wallet.GetAmount(_levelTypeForMultiplier));
                if(startBudsMultiplierData != null)
                {
                    currency = (int)(currency * startBudsMultiplierData.multiplier);
                }              
            }
            ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.SetCurrencyAmount(CurrencyType.Game, currency);

            //make sure wood crate workflow has been resumed:
            //When resetting without using showAnimation, the available wood crate starts at level zero.
            //We need to start the regular workflow again so a new wood crate is selected based on player puff level.
            ElriNix.EtSingletonComponent<ScreenManager>.instance.plantsScreen.ResumeRegularAscensionWorkflow();

            ActionEvent action = new ActionEvent("ascend", rewardInfo);
            Mentor.Instance.SendEvent(action);

        }

        /// <summary>
        /// Returns the first acquired character with no completed ascensions, arming its first-time
        /// sequence on the Plants screen if it has one. Otherwise it picks by weight.
        /// </summary>
        private CharacterData PickCharacterForGrowOp()
        {
            //admin case: check if there's a character with 0 ascension and display its tutorial sequence if any
            foreach (CharacterData character in QuestManager.Instance.acquiredCharacters)
            {
                if (character != null && CdGameManager.instance.userData.growop.GetCompletedAscensions(character.name) == 0)
                {
                    if (character.firstTimeGrowOpSequence != null)
                    {
                        ScreenBase screen = ScreenManager.instance.GetScreenFromScreenID(ScreenID.Plants);
                        if (screen != null)
                        {
                            screen.ArmNextVisitOneShotSequence(character.firstTimeGrowOpSequence);
                        }
                    }

                    return character;
                }
            }

            //pick with weight
            int totalWeight = 0;
            foreach (CharacterData character in QuestManager.Instance.acquiredCharacters)
            {
                if (character != null)
                {
                    totalWeight += character.growopWeight;
                }
            }

            // Rolls from 1 to the total weight, then subtracts weights in list order until the
            // roll reaches zero or below. With weights 3, 1 and 2 and a roll of 4, it goes 4 to 1
            // to 0 and picks the second character.
            int randomWeight = UnityEngine.Random.Range(1, totalWeight + 1);
            int index = 0;
            CharacterData randomCharacter = null;
            while (randomWeight > 0 && index < QuestManager.Instance.acquiredCharacters.Count)
            {
                randomCharacter = QuestManager.Instance.acquiredCharacters[index];
                if (randomCharacter != null)
                {
                    randomWeight -= randomCharacter.growopWeight;
                }

                index++;
            }

            return randomCharacter;
        }

        /// <summary>
        /// Records a breakpoint only when every plant's progression has reached the threshold; any
        /// plant below it sets -1, so the popup is not shown.
        /// </summary>
        public void UpdateOverallThreshold(int pBreakpoint, int pThreshold)
        {
            foreach (var plant in plantControllers)
            {
                if (plant.plantData.progression < pThreshold)
                {
                    _breakpoint = -1;
                    return;
                }
            }

            _breakpoint = pBreakpoint;
        }

        /// <summary>
        /// Pays out and shows the pending breakpoint once, then clears it to -1. The reward is deck
        /// EPS times the group breakpoint seconds, the lowest plant level and the player-level
        /// multiplier. It is split evenly and the last plant gets the remainder: 10 over 3 plants
        /// gives 3, 3 and 4.
        /// </summary>
        public void ShowOverallThresholdPopup()
        {
            if (_breakpoint > 0)
            {
                //compute threshold reward
                float epsSum = GetEffectiveDeckEPS();
                int plantMinLevel = plantControllers.Select(x => x.levelData.level).ToList().Min();
                int playerLevel = (int)ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerLevel);

                var breakpointCollection = CdDatabaseDataProvider.Instance.BreakpointCollection;

                int reward = (int)(epsSum * breakpointCollection.groupBreakpointSeconds * plantMinLevel * breakpointCollection.GetRewardMultiplier(playerLevel));

                if (reward == 0)
                {
                    string rewardInfo = "Reward is 0. Details:";
                    rewardInfo += " playerLvl=" + playerLevel;
                    rewardInfo += " totalEPS=" + epsSum;
                    rewardInfo += " grpBkptSec=" + breakpointCollection.groupBreakpointSeconds;
                    rewardInfo += " plantMinLevel=" + plantMinLevel;
                    rewardInfo += " multGrpBkptBonus=" + breakpointCollection.GetRewardMultiplier(playerLevel);

                    Debug.LogWarning(rewardInfo);
                }

                int remainder = reward % _plantControllerList.Count;
                int rewardPerPlant = reward / _plantControllerList.Count;

                for (int i = 0; i < _plantControllerList.Count; ++i)
                {
                    if (i == _plantControllerList.Count - 1)
                    {
                        rewardPerPlant += remainder;
                    }

                    _plantControllerList[i].plantData.GiveOverallThresholdReward(rewardPerPlant);
                }

                // _breakpoint is 1-based, hence the -1 when indexing the collection.
                ScreenManager.Instance.plantsScreen.ShowPlantLevelOverallRewardPopup(breakpointCollection.Breakpoint[_breakpoint - 1].Threshold, reward);
            }

            _breakpoint = -1;
        }

        /// <summary>
        /// Runs a full random pick to test availability, so its result is not reused by a later
        /// PickCard call.
        /// </summary>
        public bool IsPickCardAvailable(Rarety rarety, CardType? cardType = null, StrainType? strainType = null)
        {
            CardData card = PickCard(rarety, cardType, strainType);

            return (card != null);
        }

        /// <summary>
        /// Picks one card at random from the available list for the rarity, optionally filtered by
        /// card type and, for Strain cards, by strain when a specific strain is given. Null means
        /// nothing matches.
        /// </summary>
        public CardData PickCard(Rarety rarety, CardType? cardType = null, StrainType? strainType = null)
        {
            // Filtering works on a copy, so the shared rarity lists are not changed.
            System.Collections.Generic.List<CardData> alreadySelectedCards = new System.Collections.Generic.List<CardData>();
            foreach(var card in CdGameManager.Instance.availableCards[(int)rarety])
            {
                alreadySelectedCards.Add(card);
            }

            if (cardType != null)
            {
                alreadySelectedCards.RemoveAll(x => !(EnumHelper.GetCardTypeFromCardData(x) == cardType.Value));
                if (cardType.Value == CardType.Strain)
                {
                    if (strainType.HasValue && strainType.Value != StrainType.All && strainType.Value != StrainType.Undefined)
                    {
                        alreadySelectedCards.RemoveAll(x => (x.Strain != strainType.Value));
                    }
                }
            }
            else
            {
                // Without a type filter, the shared rarity list is read directly and only read.
                alreadySelectedCards = CdGameManager.Instance.availableCards[(int)rarety];
            }

            if (alreadySelectedCards.Count > 0)
            {
                return alreadySelectedCards[UnityEngine.Random.Range(0, alreadySelectedCards.Count)];
            }

            return null;
        }

        /// <summary>
        /// Retries while the pick is already in the given list. Retries stop when the list holds as
        /// many cards of this rarity as are available, or after as many retries as that rarity has
        /// cards. The result can therefore still be a card already in the list; with 4 cards and 1
        /// picked, it tries at most 4 more times.
        /// </summary>
        public CardData PickUniqueCard(System.Collections.Generic.List<CardData> alreadySelectedCards, Rarety rarety, CardType? cardType = null, StrainType? strainType = null)
        {
            CardData card = PickCard(rarety, cardType, strainType);
            if (card != null && alreadySelectedCards.Contains(card))
            {
                int availableCount = alreadySelectedCards.Count(c => c.Rarety == rarety);
                int totalCount = ElriNix.EtSingletonComponent<CdGameManager>.Instance.availableCards[(int)rarety].Count;
                while (availableCount < ElriNix.EtSingletonComponent<CdGameManager>.Instance.availableCards[(int)rarety].Count && alreadySelectedCards.Contains(card) && totalCount > 0)
                {
                    card = PickCard(rarety, cardType, strainType);

                    totalCount--;
                }
            }

            return card;
        }

        /// <summary>
        /// Replaces the store cards. Slot i draws a card unique in this draw from the rarity whose
        /// value is i; if none is found, it tries each lower rarity down to 0. Slots that find
        /// nothing stay empty. Each card's stock comes from the store cost data for its own rarity,
        /// which may differ from the slot's.
        /// </summary>
        public void DrawNewStoreCards()
        {
            userData.ClearCardsInShop();

            System.Collections.Generic.List<CardData> alreadySelectedCards = new System.Collections.Generic.List<CardData>();

            for (int i = 0; i < CARDS_IN_SHOP_COUNT; ++i)
            {
                CardData card = PickUniqueCard(alreadySelectedCards, (Rarety)i);

                for (int j = i - 1; card == null && j >= 0; --j)
                {
                    card = PickUniqueCard(alreadySelectedCards, (Rarety)j);
                }

                if (card != null)
                {
                    alreadySelectedCards.Add(card);

                    ShopCardRecord cardRecord = new ShopCardRecord();
                    cardRecord.CardName = card.name;
                    cardRecord.RemainingForPurchase = ElriNix.EtSingletonComponent<CdDatabaseDataProvider>.Instance.StoreCostData.GetInitialStockForRarity(card.Rarety);
                    userData.AddCardInShop(cardRecord);
                }
            }
        }

        /// <summary>
        /// Unlocks the slot in the user data first, so the matching controller's re-initialization
        /// sees the pot as unlocked.
        /// </summary>
        public void UnlockPot(DeckSlot slot)
        {
            ElriNix.EtSingletonComponent<CdGameManager>.Instance.userData.PlantBySlot(slot).isUnlock = true;
            PlantController plantController = _plantControllerList.Find(x => x.deckSlot == slot);
            plantController.Initialize(slot);
        }
    }
}
