/*
 * Classifies card data into four card types, applies card upgrades, builds card views, and
 * computes bonus multipliers from owned cards. Initialize caches hydro cards by strain and
 * puffpuff cards by ascension action, registers two multiplier functions with CdGameManager, and
 * subscribes to inventory, level, ascension and hire events. Those events rebuild the cost-sorted
 * list of hireable trimmers, except level changes, which only set a flag. The completion callback
 * of the XP loot effect reads that flag to show the level-up dialog. Initialize has to run before
 * the hydro lookups, since their caches are built there.
 */
using System.Collections.Generic;
using ElriNix;
using SoltaVex.Services.Mentor;
using System;
using UnityEngine;
using System.Linq;


namespace QuestForBuds {

    public class CardManager : EtSingletonComponent<CardManager> {

        // Cached
        private Dictionary<StrainType, List<HydroData>> _hydrosPerStrainType;
        /// <summary>
        /// PuffPuff cards whose action is All or AscensionPower; summed by GetAscensionMultiplier.
        /// </summary>
        private List<CarData> _ascensionMultiplier;
        /// <summary>
        /// PuffPuff cards whose action is All or CurrencyPerCrate; summed by GetCurrencyMultiplier.
        /// A card with action All sits in both lists.
        /// </summary>
        private List<CarData> _ascensionCurrencyPerCrate;
        /// <summary>
        /// Names of the strain cards assigned to deck slots. Initialize seeds it from the plants,
        /// and SelectAndSetGrowOpDeck rebuilds it. As a set, two slots holding the same card yield
        /// one entry.
        /// </summary>
        private HashSet<string> _cardsInCurrentDeck = new HashSet<string>();
        /// <summary>
        /// Rebuilt by RefreshAvailableTrimmers. Sorting replaces this field with a new list, so a
        /// reference taken earlier from availableTrimmers keeps the old contents.
        /// </summary>
        private List<PlantManagerData> _sortedAvailableTrimmers = new List<PlantManagerData>();
        /// <summary>
        /// Set by RefreshAvailableTrimmers. A level-qualified manager whose record is locked
        /// overwrites it each time, so the last one wins. A manager above the player level only
        /// fills it while it is still null. It can stay null.
        /// </summary>
        private PlantManagerData _defaultTrimmer;

        // Cached / Runtime
        private bool            _triggerLevelUpCelebration;
        public List<PlantManagerData> availableTrimmers { get { return _sortedAvailableTrimmers; } }
        public PlantManagerData defaultTrimmer { get { return _defaultTrimmer; } }
        /// <summary>
        /// The list is sorted by ascending HiringCost, so its first entry is the cheapest. With an
        /// empty list this falls back to _defaultTrimmer, which may be null.
        /// </summary>
        public PlantManagerData cheapestTrimmerToHire { 
            get {
                if (_sortedAvailableTrimmers.Count > 0) {
                    return _sortedAvailableTrimmers.First();
                }
                return _defaultTrimmer;
            }
        }
        
        public event Action onAvailableTrimmersChanged;
        public event Action onCurrentDeckChanged;

        /// <summary>
        /// Type tests run in order and map StrainData to Strain, HydroData to Hydro, CarData to
        /// PuffPuff and PlantManagerData to PlantManager. A null card, or any other CardData
        /// subclass, yields null because every "as" test fails.
        /// </summary>
        public static Nullable<CardType> CardTypeFromCard(CardData cardData) {
            StrainData strainData = cardData as StrainData;
            if (strainData != null){
                return CardType.Strain;
            }

            HydroData hydroData = cardData as HydroData;
            if (hydroData != null){
                return CardType.Hydro;
            }

            CarData carData = cardData as CarData;
            if (carData != null){
                return CardType.PuffPuff;
            }

            PlantManagerData trimmerData = cardData as PlantManagerData;
            if (trimmerData != null){
                return CardType.PlantManager;
            }

            return null;
        }

        /// <summary>
        /// Upgradability here means only that the progression table has a stats row for the card's
        /// rarity at its current level. Owned card count and soft currency are not compared. Null
        /// inputs or an unknown card type return false.
        /// </summary>
        public static bool IsCardUpgradable(CardData cardData, UserCardRecord cardRecord) {
            if(cardData == null || cardRecord == null) {
                return false;    
            }

            Nullable<CardType> cardType = CardTypeFromCard(cardData);
            if (cardType == null) {
                return false;
            }

            CdCardUpgradeStatData stats = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression(cardType.Value).GetStats(cardData.Rarety, cardRecord.level);
            if (stats == null) {
                 return false;
            }
            return true;
        }

        /// <summary>
        /// Stats are looked up at the current level before it is incremented, so the charge is that
        /// level's row. For example, a record at level 3 pays the level-3 NbCards and Cost and ends
        /// at level 4.
        /// </summary>
        public static void UpgradeCard(CardData card) {
            if (card ==  null) {
                return;
            }

            Nullable<CardType> cardType = CardTypeFromCard(card);
            if (cardType == null) {
                return;
            }
                
            UserCardRecord cardRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(card.name);
            CdCardUpgradeStatData stats = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression(cardType.Value).GetStats(card.Rarety, cardRecord.level);
            
            //Substract
            cardRecord.level++;
            string cardTypeString = EnumHelper.GetCardTypeFromCardData(card).ToString();
            // Event record for removing stats.NbCards copies of this card. The source is
            // "upgrade_" plus the card type name, shared with the currency record below.
            MentorInfo softCardToUpgrade = new MentorInfo();
            softCardToUpgrade.currencyName = "cards";
            softCardToUpgrade.amount = -stats.NbCards;
            softCardToUpgrade.source = "upgrade_" + cardTypeString;
            softCardToUpgrade.itemType = cardTypeString;
            softCardToUpgrade.itemName = card.name;
            softCardToUpgrade.itemAmount = cardRecord.level;
            EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.AddCardCount(card.name, -stats.NbCards, softCardToUpgrade);

            // Second deduction, stats.Cost of soft currency, tagged with the same source and item
            // fields as the card deduction.
            MentorInfo softCurrencyToUpgrade = new MentorInfo();
            softCurrencyToUpgrade.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Soft);
            softCurrencyToUpgrade.amount = -stats.Cost;
            softCurrencyToUpgrade.source = "upgrade_" + cardTypeString;
            softCurrencyToUpgrade.itemType = cardTypeString;
            softCurrencyToUpgrade.itemName = card.name;
            softCurrencyToUpgrade.itemAmount = cardRecord.level;
            EtSingletonComponent<CdGameManager>.Instance.userData.UpdateCurrencyAmount(CurrencyType.Soft, -stats.Cost, softCurrencyToUpgrade);

            EtSingletonComponent<AudioManager>.instance.PlaySound("CardLevelUp", -1, 1f);
        }

        /// <summary>
        /// Reads the same stats row that UpgradeCard charges from. Called before UpgradeCard it
        /// gives the reward for that upgrade; called after, it reads the next level's row instead.
        /// </summary>
        public static float GetUpgradeCardXpReward(CardData card) {
            if(card == null) {
                return 0;    
            }

            Nullable<CardType> cardType = CardTypeFromCard(card);
            if (cardType == null) {
                return 0;
            }

            UserCardRecord cardRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(card.name);
            CdCardUpgradeStatData stats = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression(cardType.Value).GetStats(card.Rarety, cardRecord.level);
            return stats.XpReward;
        }

        /// <summary>
        /// Picks a prefab by the card's runtime type, instantiates it at the origin, and fills its
        /// view from the player's owned-card record. If the prefab, the view component or the owned
        /// record is missing, control falls through to the later type tests and finally returns
        /// null.
        /// </summary>
        public static CardView BuildCardView(CardData cardData, Action<UpgradableCardView, CardData> onClickAction = null) {
            if (cardData == null) {
                return null;
            }

            StrainData strainData = cardData as StrainData;
            if (strainData != null && DataManager.instance.strainCardPrefab != null){
                GameObject gameObject = GameObject.Instantiate(DataManager.instance.strainCardPrefab, Vector3.zero, Quaternion.identity);
                StrainCardView view = gameObject.GetComponent<StrainCardView>();
                if(view != null) {
                    UserCardRecord data = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);
                    if (data != null) {
                        view.SetData(cardData, data);
                        if(onClickAction != null) {
                            // The handler is attached only when a view is actually returned; it
                            // receives the clicked view and its card data.
                            view.onClicked += onClickAction;
                        }
                        return view;
                    }
                }
            }
            
            HydroData hydroData = cardData as HydroData;
            if (hydroData != null && DataManager.instance.hydroCardPrefab != null){
                GameObject gameObject = GameObject.Instantiate(DataManager.instance.hydroCardPrefab, Vector3.zero, Quaternion.identity);
                HydroCardView view = gameObject.GetComponent<HydroCardView>();
                if(view != null) {
                    UserCardRecord data = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);
                    if (data != null) {
                        view.SetData(cardData, data);
                        if(onClickAction != null) {
                            view.onClicked += onClickAction;
                        }
                        return view;
                    }
                }
            }

            CarData carData = cardData as CarData;
            if (carData != null && DataManager.instance.puffpuffCardPrefab != null){
                GameObject gameObject = GameObject.Instantiate(DataManager.instance.puffpuffCardPrefab, Vector3.zero, Quaternion.identity);
                CarCardView view = gameObject.GetComponent<CarCardView>();
                if(view != null) {
                    UserCardRecord data = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);
                    if (data != null) {
                        view.SetData(cardData, data);
                        if(onClickAction != null) {
                            view.onClicked += onClickAction;
                        }
                        return view;
                    }
                }
            }

            PlantManagerData plantManagerData = cardData as PlantManagerData;
            // PlantManagerData cards reuse the hydro prefab and HydroCardView; no separate trimmer
            // prefab is used.
            if (plantManagerData != null && DataManager.instance.hydroCardPrefab != null){
                GameObject gameObject = GameObject.Instantiate(DataManager.instance.hydroCardPrefab, Vector3.zero, Quaternion.identity);
                HydroCardView view = gameObject.GetComponent<HydroCardView>();
                if(view != null) {
                    UserCardRecord data = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);
                    if (data != null) {
                        view.SetData(cardData, data);
                        if(onClickAction != null) {
                            view.onClicked += onClickAction;
                        }
                        return view;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Trimmer availability is refreshed on a new card, a card upgrade, an ascension or a hire.
        /// A player level change only arms the celebration flag. Each call adds another full set of
        /// handlers.
        /// </summary>
        public void Initialize() {
            EtSingletonComponent<CdGameManager>.instance.userData.ownedCards.onNewCardFound += HandleCardInventoryEventNotification;
            EtSingletonComponent<CdGameManager>.instance.userData.ownedCards.onCardUpgraded += HandleCardInventoryEventNotification;
            EtSingletonComponent<CdGameManager>.instance.userData.wallet.onPlayerLevelChanged += HandlePlayerLevelChanged;
            EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), (Action)(() => {
                RefreshAvailableTrimmers();
            }));

            // Hire listeners go only on plant controllers present when this runs.
            foreach (var plantController in EtSingletonComponent<CdGameManager>.instance.plantControllers) {
                plantController.onTrimmerHired += (controller) => {
                    RefreshAvailableTrimmers();
                };
            }

            // Seeds the deck set from the strain card name stored on each slot's plant.
            foreach(DeckSlot slot in System.Enum.GetValues(typeof(DeckSlot))) {
                PlantData p = EtSingletonComponent<CdGameManager>.Instance.userData.PlantBySlot(slot);
                _cardsInCurrentDeck.Add(p.strainCardName);
            }

            // Hydro cards are grouped by ImpactedStrain. Cards whose ImpactedStrain is
            // StrainType.All go under the All key, which the bonus lookups add on top of each
            // specific strain.
            _hydrosPerStrainType = new Dictionary<StrainType, List<HydroData>>();
            // ConvertAll with "as" turns any entry that is not HydroData into null. Such entries
            // are logged with their index and skipped.
            List<HydroData> hydrosInDB = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.Hydro).Values.ConvertAll(x => x as HydroData);
            for (int i = 0; i < hydrosInDB.Count; i++){
                HydroData card = hydrosInDB[i];
                if (card != null){
                    if (!_hydrosPerStrainType.ContainsKey(card.ImpactedStrain)) {
                        _hydrosPerStrainType.Add(card.ImpactedStrain, new List<HydroData>());
                    }
                    _hydrosPerStrainType[card.ImpactedStrain].Add(card);
                }
                else{
                    Debug.LogError("Incorrect entry found in Hydro cards database, at index #" + i);
                }
            }

            _ascensionMultiplier = new List<CarData>();
            _ascensionCurrencyPerCrate = new List<CarData>();
            List<CarData> asccensionsInDB = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.PuffPuff).Values.ConvertAll(x => x as CarData);
            for (int i = 0; i < asccensionsInDB.Count; i++){
                CarData card = asccensionsInDB[i];
                if (card != null){
                    // Actions other than All, CurrencyPerCrate and AscensionPower leave the card
                    // out of both lists.
                    switch (card.Action) {
                        case E_CdAscensionUpgradeAction.All:
                            _ascensionMultiplier.Add(card);
                            _ascensionCurrencyPerCrate.Add(card);
                            break;
                        case E_CdAscensionUpgradeAction.CurrencyPerCrate:
                            _ascensionCurrencyPerCrate.Add(card);
                            break;  
                        case E_CdAscensionUpgradeAction.AscensionPower:
                            _ascensionMultiplier.Add(card);
                            break;  
                    }
                }
                else{
                    Debug.LogError("Incorrect entry found in Puffpuff cards database, at index #" + i);
                }
            }

            // Hands the game manager functions rather than values, so each evaluation sums the
            // current card levels.
            EtSingletonComponent<CdGameManager>.Instance.AscensionPowerMutliplier.SetFunc(GetAscensionMultiplier);
            EtSingletonComponent<CdGameManager>.Instance.GetCurrencyMultiplier.SetFunc(GetCurrencyMultiplier);
        }

        /// <summary>
        /// Both inventory events share this handler; the card name and record are ignored because
        /// the whole trimmer list is rebuilt.
        /// </summary>
        private void HandleCardInventoryEventNotification(string name, UserCardRecord cardRecord) {
            RefreshAvailableTrimmers();
        }

        private void HandlePlayerLevelChanged(float playerLevel) {
            _triggerLevelUpCelebration = true;
        }

        /// <summary>
        /// Resolves a deck from the current character's rules and applies it only when every slot
        /// is filled. Each slot's plant gets the chosen card name, and the set is rebuilt to match.
        /// </summary>
        public void SelectAndSetGrowOpDeck() {
            Deck deck = SelectDeckFromCurrentRules();
            if (deck != null) {
                if (deck.IsDeckComplete()) {
                    // Cleared before the loop, so a slot that fails with a logged error leaves its
                    // card out of the set. onCurrentDeckChanged still fires after the loop.
                    _cardsInCurrentDeck.Clear();
                    foreach (DeckSlot slot in System.Enum.GetValues(typeof(DeckSlot))) {
                        CardData data = deck.GetCard(slot);
                        if (data != null) {
                            PlantData plantData = EtSingletonComponent<CdGameManager>.Instance.userData.PlantBySlot(slot);
                            if (plantData != null) {
                                plantData.strainCardName = data.name;
                                _cardsInCurrentDeck.Add(plantData.strainCardName);
                            }
                            else {
                                Debug.LogError("CardManager.SelectAndSetGrowOpDeck: Can not get plant data for " + slot);
                            }
                        }
                        else {
                            Debug.LogError("CardManager.SelectAndSetGrowOpDeck: Can not get card from best deck for " + slot);
                        }
                    }
                    if (onCurrentDeckChanged != null) {
                        onCurrentDeckChanged();
                    }
                }
                else {
                    Debug.LogError("CardManager.SelectAndSetGrowOpDeck: Resolved deck is uncomplete.");
                }
            }
            else {
               Debug.LogError("CardManager.SelectAndSetGrowOpDeck: Can not select a deck."); 
            }
        }

        /// <summary>
        /// Each unlocked card above level 0 adds GetValue(level) minus 1. The strain's own hydros
        /// are summed first, then the All hydros, then 1 is added back and the result floored at 1.
        /// For example, values 1.2 and 1.5 give 0.2 + 0.5 + 1 = 1.7. Values below 1 reduce the sum,
        /// but the floor keeps it at least 1. If the dictionary has no key for the strain or for
        /// All, the indexer throws KeyNotFoundException.
        /// </summary>
        public float GetGlobalHydroBonusMultiplier(StrainType pStrainType) {
            float multiplier = 0.0f;
            if (_hydrosPerStrainType != null) {
                float hydroPercentageBonus = 0.0f;
                List<HydroData> hydroDataArray = _hydrosPerStrainType[pStrainType];
                for (int i = 0; i < hydroDataArray.Count; i++) {
                    HydroData hydroData = hydroDataArray[i];
                    UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(hydroData.name);
                    if (record.isUnlocked && record.level > 0) {
                        // GetValue is used as a factor where 1 means no bonus, which is why 1 is
                        // subtracted before summing.
                        hydroPercentageBonus = hydroData.GetValue(record.level);
                        multiplier += (hydroPercentageBonus - 1.0f);
                    }
                }
                
                hydroDataArray = _hydrosPerStrainType[StrainType.All];
                for (int i = 0; i < hydroDataArray.Count; i++){
                    HydroData hydroData = hydroDataArray[i];
                    UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(hydroData.name);
                    if (record.isUnlocked && record.level > 0) {
                        hydroPercentageBonus = hydroData.GetValue(record.level);
                        multiplier += (hydroPercentageBonus - 1.0f);
                    }
                }
            }

            multiplier += 1.0f;
            return Mathf.Max(multiplier, 1.0f);
        }

        /// <summary>
        /// Lists "name : value" strings, for example "X : 1.5", for unlocked hydros above level 0
        /// with a positive value. The strain's own cards come first, then the All cards. All and
        /// Undefined are rejected with a logged error and an empty list.
        /// </summary>
        public List<string> GetDurationMultiplierNames(StrainType pStrainType) {
            List<string> names = new List<string>();
            if (pStrainType == StrainType.All || pStrainType == StrainType.Undefined) {
                Debug.LogError("Unexpected strain type: " + pStrainType);
                return names;
            }
            List<HydroData> hydroDataArray = _hydrosPerStrainType[pStrainType];
            for (int i = 0; i < hydroDataArray.Count; i++) {
                HydroData hydroData = hydroDataArray[i];
                UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(hydroData.name);
                if (record.isUnlocked && record.level > 0) {
                    float value = hydroData.GetValue(record.level);
                    if (value > 0) {
                        names.Add(string.Format("{0} : {1}", hydroData.name, value));
                    }
                }
            }
            
            hydroDataArray = _hydrosPerStrainType[StrainType.All];
            for (int i = 0; i < hydroDataArray.Count; i++){
                HydroData hydroData = hydroDataArray[i];
                UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(hydroData.name);
                if (record.isUnlocked && record.level > 0) {
                    float value = hydroData.GetValue(record.level);
                    if (value > 0) {
                        names.Add(string.Format("{0} : {1}", hydroData.name, value));
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Same summing as the hydro multiplier, over the AscensionPower cards: each unlocked level
        /// above 0 adds GetValue minus 1, and the total plus 1 is floored at 1. It is called
        /// through the function registered with CdGameManager in Initialize.
        /// </summary>
        protected float GetAscensionMultiplier() {
            float multiplier = 0.0f;
            
            float percentageBonus = 0.0f;
            for (int i = 0; i < _ascensionMultiplier.Count; i++){
                CarData carData = _ascensionMultiplier[i];
                UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(carData.name);
                if (record.isUnlocked && record.level > 0) {
                    percentageBonus = carData.GetValue(record.level);
                    multiplier += (percentageBonus - 1.0f);
                }
            }   
            

            multiplier += 1.0f;
            return Mathf.Max(multiplier, 1.0f);
        }

        /// <summary>
        /// Only the Ascension currency gets a bonus; every other currency returns a neutral 1.
        /// </summary>
        protected float GetCurrencyMultiplier(CurrencyType pCurrency) {
			if (pCurrency != CurrencyType.Ascension)
			{
				return 1.0f;
			}
			
            // Sums GetValue minus 1 over the CurrencyPerCrate cards, adds 1 and floors at 1, as in
            // GetAscensionMultiplier.
            float multiplier = 0.0f;
            
            float percentageBonus = 0.0f;
            for (int i = 0; i < _ascensionCurrencyPerCrate.Count; i++){
                CarData carData = _ascensionCurrencyPerCrate[i];
                UserCardRecord record = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(carData.name);
                if (record.isUnlocked && record.level > 0) {
                    percentageBonus = carData.GetValue(record.level);
                    multiplier += (percentageBonus - 1.0f);
                }
            }   
           
            multiplier += 1.0f;
            return Mathf.Max(multiplier, 1.0f);
        }

        /// <summary>
        /// Returns null when there is no current character or it has no deck rules. Otherwise the
        /// rules' card list is wrapped in a Deck without checking completeness;
        /// SelectAndSetGrowOpDeck does that check.
        /// </summary>
        public Deck SelectDeckFromCurrentRules() {
            List<KeyValuePair<DeckSlot, CardData>> deckCards = GetDeckFromCurrentRules();
            if (deckCards != null){
                Deck deck = new Deck();
                deck.SetFromList(deckCards);
                return deck;
            }
            return null;
        }
        
        private List<KeyValuePair<DeckSlot, CardData>> GetDeckFromCurrentRules() {
            CharacterData currentCharacter = EtSingletonComponent<CdGameManager>.instance.userData.growop.GetCharacter();
            if (currentCharacter == null) {
                return null;
            }
            if (currentCharacter.deckRules == null) {
                return null;
            }
            return currentCharacter.deckRules.SelectCardsForDeck();
        }

        /// <summary>
        /// Name membership in the set kept by Initialize and SelectAndSetGrowOpDeck.
        /// </summary>
        public bool IsCardInCurrentRegistered(string cardName) {
            return _cardsInCurrentDeck.Contains(cardName);
        }

        /// <summary>
        /// A manager is listed when the player level reaches its UnlockLevel, its record is
        /// unlocked, it is not hired, and it affects at least one plant. The list is then sorted by
        /// ascending HiringCost; OrderBy is stable, so equal costs keep database order. The event
        /// fires on every call, including when the database has no managers.
        /// </summary>
        public void RefreshAvailableTrimmers() {
            _sortedAvailableTrimmers.Clear();
            _defaultTrimmer = null;
            List<PlantManagerData> managersInDB = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.PlantManager).Values.ConvertAll(x => x as PlantManagerData);
            // The level is read from the wallet and cast to int, which truncates; for example 4.9
            // becomes 4.
            int userLevel = (int)EtSingletonComponent<CdGameManager>.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);
            if (managersInDB.Count > 0) {
                using (var enumerator = managersInDB.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        PlantManagerData managerData = enumerator.Current;
                        if (userLevel >= managerData.UnlockLevel) {
                            UserCardRecord managerRecord = managerData.record;
                            if (managerRecord != null) {
                                if (managerRecord.isUnlocked) {
                                    if (!managerData.isHired() && managerData.GetAffectedPlants().Count > 0) {
                                        _sortedAvailableTrimmers.Add(managerData);
                                    }
                                }
                                else {
                                    // A level-qualified manager with a locked record becomes the
                                    // default trimmer.
                                    _defaultTrimmer = managerData;
                                }
                            }
                        }
                        else if (_defaultTrimmer == null) {
                            // A manager above the player level is used only if nothing has set the
                            // default yet.
                            _defaultTrimmer = managerData;
                        }
                    }
                }
                if (_sortedAvailableTrimmers.Count > 0) {
                    _sortedAvailableTrimmers = _sortedAvailableTrimmers.OrderBy(manager => {
                        return manager.HiringCost();
                    }).ToList();
                }
            }
            if (onAvailableTrimmersChanged != null) {
                onAvailableTrimmersChanged();
            }
        }

        /// <summary>
        /// First tries the cheapest available trimmer whose strain equals the given type exactly;
        /// strain All does not match here. Otherwise it walks every database manager of that strain
        /// that affects plants, in cost order, and returns the first locked one. If all are
        /// unlocked, it returns the most expensive one, or null if none match.
        /// </summary>
        public PlantManagerData GetFeaturedTrimmer(StrainType type) {
            IOrderedEnumerable<PlantManagerData> orderedManagersOfType = from x in _sortedAvailableTrimmers
									 where x.Strain == type
									 orderby x.HiringCost()
									 select x;
            if (orderedManagersOfType != null && orderedManagersOfType.Count<PlantManagerData>() > 0) {
				return orderedManagersOfType.First();
			}
            orderedManagersOfType = from x in (from x in EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.PlantManager).Values.ToList().ConvertAll(x => x as PlantManagerData)
                                     where x.Strain == type
                                     select x)
                         where x.GetAffectedPlants().Count > 0
                         orderby x.HiringCost()
                         select x;
            PlantManagerData featured = null;
            foreach (PlantManagerData manager in orderedManagersOfType) {
                featured = manager;
                if (!manager.record.isUnlocked) {
                    break;
                }
            }
            return featured;
        }

        /// <summary>
        /// Picks the cheapest available trimmer whose strain is the plant's strain or All, whose
        /// record exists and is unlocked, and whose isAvailable returns true. Returns null for a
        /// null plant, a plant without strain card data, or no match.
        /// </summary>
        public PlantManagerData GetNextAvailableTrimmer(PlantData plantData) {
            if (plantData == null) {
                return null;
            }
            if (plantData.strainCardData == null) {
                return null;
            }
            IOrderedEnumerable<PlantManagerData> orderedManagersOfType = from x in (from x in (from x in _sortedAvailableTrimmers
                                                                               where x.Strain == plantData.strainCardData.Strain || x.Strain == StrainType.All
                                                                               select x)
                                                                   where x.record != null ? x.record.isUnlocked : false
                                                                   select x)
                                                       where x.isAvailable()
                                                       orderby x.HiringCost()
                                                       select x;
            if (orderedManagersOfType.Count<PlantManagerData>() == 0) {
                return null;
            }
            return orderedManagersOfType.First();
        }

        /// <summary>
        /// Subtracts lootAmount from PlayerXp as an offset under a new group id, then plays the
        /// loot explosion. A zero source or size is logged, but the effect still runs.
        /// </summary>
        public void StartPlayerXPLootEffect(float lootAmount, Vector2 lootSource, Vector2 lootSize, Action onLootsCollected = null) {
                        
            LootExplosion.Loot xpLoot = new LootExplosion.Loot();
            List<LootExplosion.Loot> loots = new List<LootExplosion.Loot>();
            xpLoot.spawningWorldLocation = lootSource;
            if (xpLoot.spawningWorldLocation == Vector2.zero) {
                Debug.LogError("Card Upgrade XP loots: loot source is zero.");
            }
            xpLoot.size = lootSize;
            if (xpLoot.size == Vector2.zero) {
                Debug.LogError("Card Upgrade XP loots: loot size is zero."); 
            }
            loots.Add(xpLoot);
            int lootGroupId = EtSingletonComponent<CdGameManager>.Instance.userData.wallet.AddCurrencyOffset(CurrencyType.PlayerXp, -lootAmount, CurrencyOffset.NO_GROUP_ID);
            LootExplosion.Explode(CurrencyType.PlayerXp.ToString(), lootAmount, loots, "Xp loot", null, null, null,
                ()=> {
                    EtSingletonComponent<CdGameManager>.Instance.userData.wallet.ClearCurrencyOffset(CurrencyType.PlayerXp, lootGroupId);
                    if (onLootsCollected != null) {
                        onLootsCollected.Invoke();
                    }
                    if(_triggerLevelUpCelebration) {
                        StartLevelUpCelebration();
                    }
                }, true, lootGroupId);
        }

        /// <summary>
        /// The flag is cleared before the dialog is requested, so a null dialog drops this
        /// celebration instead of retrying it. The level shown is read when the dialog opens.
        /// </summary>
        private void StartLevelUpCelebration() {
            _triggerLevelUpCelebration = false;
            LevelUpCelebrationDialog celebrationDlg = ScreenManager.instance.ShowLevelUpCelebrationDialogSync();
            if(celebrationDlg == null) {
                return;
            }
            
            int level = (int)EtSingletonComponent<CdGameManager>.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);
            celebrationDlg.Initialize(level);
            celebrationDlg.Show();
        }
    }
}
