/*
 * Shows one deck slot's plant and lets the player harvest it. Initialize resolves the slot's
 * PlantController, subscribes to its events and draws the current state through SetData.
 * UpdatePlantAndTimer turns the controller's harvest completion ratio into one of ten growth
 * stages. When a harvest is ready, the player can swipe over buds (OnDrag), tap or end a drag to
 * take every remaining bud (OnDragEnded), or press the collect button. These paths can play loot
 * explosions while a negative wallet offset holds back the credited amount until the loot lands.
 * Offset group ids gather in _budExplosionGroupIDs until OnHarvestFullyCollectedHandler clears
 * them and notifies the controller, so Initialize must run before anything that reads _controller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ElriNix;
using UnityEngine.EventSystems;
using SoltaVex.Services.Time;

namespace QuestForBuds
{
    /// <summary>
    /// MonoBehaviour for one plant slot on the plants screen; subclasses can override Awake,
    /// SetData, RefreshTime and RefreshData.
    /// </summary>
    public class PlantView : MonoBehaviour
    {
        /// <summary>
        /// Names the sub-elements that ModifyPlantPartVisibility can toggle; Card_Details_Popup
        /// maps to a flag rather than a GameObject.
        /// </summary>
        public enum PlantPart
        {
            Buy_Button = 1,
            Progress_Bar = 2,
            Info_Panel = 3,
            Timer = 4,
            Pot = 5,
            Floating_Card = 6,
            Card_Details_Popup = 7
        }

        #region SerializedFields
        [Header("Containers")]
        [SerializeField]
        protected Transform _plantAnimationContainer;
        /// <summary>
        /// Toggled all together by SetCollidersActivity while bud loot explodes; a null array is
        /// skipped.
        /// </summary>
        [SerializeField]
        protected GameObject[] _collidersContainer;

        [Header("Harvest Animation Settings")]
        [SerializeField]
        [Tooltip("Set the layer name to use for the bud loots.")]
        protected string _lootLayer;

        [Header("Structure")]
        [SerializeField]
        protected GameObject[] _disabledWhenLocked;
        [SerializeField]
        protected Image _timeLeftBackingImage;
        /// <summary>
        /// Fill amount mirrors the harvest completion ratio (0 to 1); its parent GameObject is what
        /// the Timer part and ModifyPlantUIVisibility hide.
        /// </summary>
        [SerializeField]
        protected Image _timeLeftFillingImage;
        [SerializeField]
        protected TextMeshProUGUI _progressionLabel;
        /// <summary>
        /// Fill amount is the breakpoint progress passed to RefreshData.
        /// </summary>
        [SerializeField]
        protected Image _progressionImage;
        /// <summary>
        /// Cast to RectTransform in ShowBaggieReward, whose position and scaled rect give the spawn
        /// point and size of reward loot.
        /// </summary>
        [SerializeField]
        protected Transform _baggie;
        [SerializeField]
        protected Button _buyButton;
        [SerializeField]
        protected TextMeshProUGUI _buyQuantityLabel;
        [SerializeField]
        protected TextMeshProUGUI _costLabel;
        [SerializeField]
        protected Button _infoPopupButton;
        [SerializeField]
        protected Button _collectButton;
        [SerializeField]
        protected GameObject _uiContainer;
        [SerializeField]
        protected TextMeshProUGUI _baggieAmountText;
        [SerializeField]
        protected GrowUI _baggieAmountGrowUI;
        [SerializeField]
        protected PotView _potView;
        [SerializeField]
        protected StrainCardView _cardView;
        [SerializeField]
        protected Animator _cardAnimator;
        [SerializeField]
        protected Animator _timerAnimator;
        /// <summary>
        /// Shown only while the plant has auto-collect, as set by OnTimerStyleRefresh.
        /// </summary>
        [SerializeField]
        protected Transform _automatedTimerDisplay;
        /// <summary>
        /// Active only while a ready harvest can still be swiped or tapped; SetData,
        /// OnCollectClicked and the last bud batch hide it again.
        /// </summary>
        [SerializeField]
        protected Dragable _harvestSwipeArea;
        [SerializeField]
        protected TrimmerHiringButtonForPlants _hiringShortcutButton;
        #endregion

        #region NonSerializedFields

        /// <summary>
        /// Slot given to Initialize; PotView.Set reads it on each SetData.
        /// </summary>
        private DeckSlot _slot;

        protected PlantController _controller;
        private PlantsScreen _plantsScreen;

        /// <summary>
        /// Strain name of the plant model currently built; null on the first SetData, which forces
        /// a build.
        /// </summary>
        private string _currentStrainName;
        private GameObject _animatedPlantGO;
        private AnimatedPlantView _animatedPlantView;

        /// <summary>
        /// Waiting payout captured on the first bud batch; each batch pays a share of this fixed
        /// amount, so later batches are not affected by what earlier ones collected.
        /// </summary>
        private float _initialPayoutToCollect;
        /// <summary>
        /// Set to the ready payout, reduced by each batch's share and reset to 0 after the last
        /// batch.
        /// </summary>
        private float _remainingPayoutToCollect;

        /// <summary>
        /// Buds collected in the current harvest; 0 marks the next batch as the first, and
        /// OnHarvestReadyHandler resets it.
        /// </summary>
        private int _collectedBudCount;

        /// <summary>
        /// Wallet offset group ids from bud explosions still in flight; cleared together in
        /// OnHarvestFullyCollectedHandler.
        /// </summary>
        private List<int> _budExplosionGroupIDs = new List<int>();
        /// <summary>
        /// When false, OnCardDetailsClicked does nothing at all, including its buy shortcut.
        /// </summary>
        private bool _showCardDetailsPopup = true;

        /// <summary>
        /// Half extents in world units of the rectangle tested against buds in OnDrag, so the
        /// finger covers 3 by 0.8 units.
        /// </summary>
        private float _fingerHalfWidth = 1.5f;
        private float _fingerHalfHeight = 0.4f;

        /// <summary>
        /// Scratch batch shared by OnDrag, OnDragEnded and StartPartialBudHarvestExplosion, which
        /// clears it after each batch.
        /// </summary>
        private List<Transform> _currentBudsToCollect = new List<Transform>();

        /// <summary>
        /// Current growth stage, 1 to 10 once set; 0 forces the next UpdatePlantStage call to
        /// report a change.
        /// </summary>
        private int _currentStage = 0;
        #endregion

        #region Properties

        public PlantController plantController
        {
            get { return _controller; }
        }

        public PlantsScreen plantScreen
        {
            get { return _plantsScreen; }
        }
        #endregion

        #region BuiltInMethods

        /// <summary>
        /// Starts the timer bar empty before any data arrives.
        /// </summary>
        protected virtual void Awake()
        {
            this._timeLeftFillingImage.fillAmount = 0;
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Wires this view to the slot's controller and must be called once before any other
        /// member. Upgrade, tick, data and harvest events feed the handlers below, and the plant
        /// data raises the baggie reward events. It ends with SetData, so the view reflects the
        /// current state without waiting for an event.
        /// </summary>
        public void Initialize(DeckSlot deckSlot)
        {
            _slot = deckSlot;
            _controller = PlantController.GetControllerByDeckSlot(deckSlot);

            _plantsScreen = ScreenManager.instance.plantsScreen;
            _controller.onUpgrade += OnPlantUpgraded;
            _controller.OnTick.AddListener(RefreshTime);
            _controller.OnDataUpdate.AddListener(RefreshData);
            _controller.OnSetData.AddListener(SetData);

            _controller.onHarvestReady += OnHarvestReadyHandler;
            _controller.onHarvestCollecting += OnHarvestCollectingHandler;
            _controller.onTrimmerHired += OnTimerStyleRefresh;

            _controller.plantData.onBaggieRewardsReady += OnBaggieRewardsReadyHandler;
            _controller.plantData.onPlantsOverallLevelRewardReady += OnPlantsOverallLevelRewardReadyHandler;

            // The buy button only asks the controller to upgrade; visual and sound feedback come
            // back through onUpgrade into OnPlantUpgraded.
            _buyButton.onClick.AddListener(() => {
                _controller.Upgrade();
            });

            if (_infoPopupButton != null)
            {
                _infoPopupButton.onClick.AddListener(OnCardDetailsClicked);
            }


            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollectClicked);
            }

            // The swipe area starts hidden until OnHarvestReadyHandler shows it; both a drag end
            // and a plain click go to OnDragEnded, so one tap collects every remaining bud.
            if (_harvestSwipeArea != null)
            {
                _harvestSwipeArea.Initialize();
                _harvestSwipeArea.OnDragMove += OnDrag;
                _harvestSwipeArea.OnDragEnd += OnDragEnded;
                _harvestSwipeArea.OnClicked += OnDragEnded;
                _harvestSwipeArea.gameObject.SetActive(false);                
            }

            SetData(_controller.plantData.strainCardData, _controller.plantData);
        }

        protected virtual void SetData(StrainData strainData, PlantData plantData)
        {
            if (_potView != null)
            {
                _potView.Set(_slot);
            }
            bool forceNewPlant = false;
            // A null name (first call) or a different strain name both force a new model; the same
            // strain keeps the existing one.
            if (_currentStrainName == null)
            {
                forceNewPlant = true;
            }
            else if (_currentStrainName != strainData.name)
            {
                forceNewPlant = true;
            }

            if (forceNewPlant)
            {
                if (_plantAnimationContainer != null)
                {
                    // clear animationcontainer
                    for (int i = _plantAnimationContainer.childCount - 1; i >= 0; i--)
                    {
                        Transform child = _plantAnimationContainer.GetChild(i);
                        child.SetParent(null, false);
                        Destroy(child.gameObject);
                    }

                    if (strainData.cardRecord != null)
                    {
                        int plantLevel = strainData.cardRecord.level;
                        // A level of 0 or less logs an error and leaves _currentStrainName
                        // unchanged, so the next SetData tries the build again.
                        if (plantLevel > 0)
                        {
                            _animatedPlantGO = AnimatedPlantFactory.BuildPlant(strainData, plantLevel);
                            _animatedPlantGO.transform.SetParent(_plantAnimationContainer, false);
                            _animatedPlantView = _animatedPlantGO.GetComponent<AnimatedPlantView>();
                            _currentStrainName = strainData.name;
                        }
                        else
                        {
                            Debug.LogError("PlantView references [" + strainData.name + "] with unexpected level[" + plantLevel + "]");
                        }
                    }
                    else
                    {
                        Debug.LogError("PlantView references [" + strainData.name + "] with no user record");
                    }
                }
                else
                {
                    Debug.LogError("PlantView has no container set for the animated plant. Check references in Unity.");
                }
            }

            // Any shown harvest progress is discarded here and re-derived by UpdatePlantAndTimer
            // at the end.
            _timeLeftFillingImage.fillAmount = 0;

            if (_timerAnimator != null && _timerAnimator.isActiveAndEnabled)
            {
                // Triggers are set only on an active animator; resetting HarvestReady first stops
                // a pending ready trigger from firing after the collected one.
                _timerAnimator.ResetTrigger("HarvestReady");
                _timerAnimator.SetTrigger("HarvestCollected");
            }
            // Reapplies the auto-collect timer style for the current controller state.
            OnTimerStyleRefresh(plantController);



            // Collection controls start disabled; OnHarvestReadyHandler enables them when a
            // harvest waits.
            if (_collectButton != null)
            {
                _collectButton.interactable = false;
            }

            if (_harvestSwipeArea != null)
            {
                _harvestSwipeArea.gameObject.SetActive(false);
            }

            foreach (GameObject go in _disabledWhenLocked)
            {
                go.SetActive(plantData.isUnlock);
            }

            if (_cardView != null)
            {
                _cardView.SetData(strainData, strainData.cardRecord);
            }

            if (_cardAnimator != null)
            {
                // The floating card shows only for an unlocked plant whose progression is 0; any
                // other state hides it.
                if (plantData.progression == 0 && plantData.isUnlock)
                {
                    _cardAnimator.gameObject.SetActive(true);
                    _cardAnimator.SetTrigger("floating");
                }
                else
                {
                    _cardAnimator.gameObject.SetActive(false);
                }
            }

            if (_hiringShortcutButton != null)
            {
                _hiringShortcutButton.SetData(_controller);
            }

            // Hiding every stage and zeroing _currentStage makes UpdatePlantStage report a change,
            // so the right stage object is activated again.
            _animatedPlantView.DisableAllStages();
            _currentStage = 0;

            UpdatePlantAndTimer();
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// If the buy button is usable and the card is visibly in its Floating state, a tap on info
        /// acts as a buy click; otherwise it opens the strain details dialog.
        /// </summary>
        private void OnCardDetailsClicked()
        {
            if (_showCardDetailsPopup)
            {
                if (_buyButton.interactable && _cardAnimator.gameObject.activeInHierarchy)
                {
                    if (_cardAnimator.GetCurrentAnimatorStateInfo(0).IsName("Floating"))
                    {
                        _buyButton.onClick.Invoke();
                        return;
                    }
                }
                // The dialog call can return null, in which case nothing is shown.
                StrainDetailedView strainDetailsView = ScreenManager.instance.ShowStrainCardDetailsDialogSync();
                if (strainDetailsView != null)
                {

                    strainDetailsView.Show(plantController.plantData.strainCardData, plantController.levelData);
                }
            }
        }

        /// <summary>
        /// Collects the whole waiting harvest at once, and only when a harvest is waiting.
        /// </summary>
        private void OnCollectClicked()
        {
            if (plantController.plantData.isHarvestWaiting)
            {
                // The payout is read before the controller calls below, so the amount credited and
                // animated is the one waiting at click time.
                float payoutToCollect = plantController.plantData.waitingPayout;
                plantController.StartManualCollection();
                plantController.ManualCollect(false);
                // The full payout is credited directly; StartCollectAnimationState may then add a
                // matching negative offset so the shown balance rises only when the loot animation
                // ends.
                CdGameManager.Instance.userData.wallet.AddAmount(CurrencyType.Game, payoutToCollect, null);
                if (_timerAnimator != null && _timerAnimator.isActiveAndEnabled)
                {
                    _timerAnimator.SetTrigger("HarvestCollected");
                    _timerAnimator.ResetTrigger("HarvestReady");
                }
                if (_harvestSwipeArea != null)
                {
                    _harvestSwipeArea.gameObject.SetActive(false);
                }
                StartCollectAnimationState(plantController, payoutToCollect);
            }
        }

        /// <summary>
        /// Level 1 means the plant was just seeded: the stage is re-evaluated, the card switches
        /// from floating to planting and the seeding sound plays; any other level only plays the
        /// purchase sound.
        /// </summary>
        private void OnPlantUpgraded(PlantController plantController, int plantLevelReached)
        {
            if (plantLevelReached == 1)
            {
                _currentStage = 0;
                UpdatePlantAndTimer();
                if (_cardAnimator != null)
                {
                    _cardAnimator.ResetTrigger("floating");
                    _cardAnimator.SetTrigger("planting");
                }

                AudioManager.instance.PlaySound("PlantSeeded", -1, 1f);
            }
            else
            {
                AudioManager.instance.PlaySound("PlantPurchase", -1, 1f);
            }
        }

        /// <summary>
        /// Only currency items spawn a baggie explosion; other item types in the array are ignored
        /// here.
        /// </summary>
        private void OnBaggieRewardsReadyHandler(PlantData plantData, BaseItem[] rewards)
        {

            foreach (BaseItem item in rewards)
            {
                CdCurrencyItem currencyItem = item as CdCurrencyItem;
                if (currencyItem != null)
                {
                    ShowBaggieReward(currencyItem.CurrencyType, currencyItem.ComputeAmountGivenToPlayer());
                }
            }
        }

        private void OnPlantsOverallLevelRewardReadyHandler(PlantData plantData, int reward)
        {
            ShowBaggieReward(CurrencyType.Game, reward);
        }

        /// <summary>
        /// Bursts reward loot out of the baggie, then credits it visibly when the loot lands. Game
        /// currency spawns one loot and shows the formatted amount on the baggie label; Soft,
        /// Premium and Ascension spawn one loot per unit, so an amount of 3 gives three identical
        /// loots. The negative offset hides the amount from the shown balance until the completion
        /// callback clears its group.
        /// </summary>
        private void ShowBaggieReward(CurrencyType currencyType, int amount)
        {
            if (_baggie != null)
            {
                string explosionAudioKey = currencyType.ToString(); // expecting "Game", "Premium" as audio keys in LootExplosion.Explode

                List<LootExplosion.Loot> loots = new List<LootExplosion.Loot>();

                LootExplosion.Loot loot = new LootExplosion.Loot();
                loot.spawningWorldLocation = _baggie.position;

                RectTransform baggieRectTransform = _baggie as RectTransform;
                // Size is the rect scaled by the absolute local scale, so a mirrored baggie still
                // yields a positive size.
                loot.size = new Vector2(baggieRectTransform.rect.width * Mathf.Abs(baggieRectTransform.localScale.x), baggieRectTransform.rect.height * Mathf.Abs(baggieRectTransform.localScale.y));
                switch (currencyType)
                {
                    case CurrencyType.Game:
                        loots.Add(loot);
                        _baggieAmountText.text = "*" + FormattingUtilities.GetFormattedNumber(amount, true, false, false, false, false);
                        _baggieAmountGrowUI.Play();
                        break;
                    case CurrencyType.Soft:
                    case CurrencyType.Premium:
                    case CurrencyType.Ascension:
                        for (int i = 0; i < amount; i++)
                        {
                            loots.Add(loot);
                        }
                        break;
                }
                int groupId = CdGameManager.Instance.userData.wallet.AddCurrencyOffset(currencyType, -amount);
                CdGameManager.Instance.ForceDataRefreshForPlantViewers();
                // The completion callback clears this explosion's own offset group, not the bud
                // groups, and refreshes plant viewers again only for Game currency.
                LootExplosion.Explode(explosionAudioKey, amount, loots, "Loot", null, null, null, () =>
                {
                    CdGameManager.Instance.userData.wallet.ClearCurrencyOffset(currencyType, groupId);
                    if (currencyType == CurrencyType.Game)
                    {
                        CdGameManager.Instance.ForceDataRefreshForPlantViewers();
                    }
                }, true, groupId);
            }
        }

        /// <summary>
        /// Auto-collect plants get a 1.3x timer that is forced to the collected state, plus the
        /// automated display. Other plants go back to 1x scale and lose the display. In the auto
        /// branch the scale changes only while the animator is active; the other branch sets it
        /// whenever the animator exists.
        /// </summary>
        private void OnTimerStyleRefresh(PlantController plantController)
        {
            if (plantController.plantData.hasAutoCollect)
            {
                if (_timerAnimator != null && _timerAnimator.isActiveAndEnabled)
                {
                    _timerAnimator.ResetTrigger("HarvestReady");
                    _timerAnimator.SetTrigger("HarvestCollected");

                    Vector3 timerScale = Vector3.one;
                    timerScale.x = 1.3f;
                    timerScale.y = 1.3f;

                    _timerAnimator.gameObject.transform.localScale = timerScale;
                }
                if (_automatedTimerDisplay != null)
                {
                    _automatedTimerDisplay.gameObject.SetActive(true);
                }
            }
            else
            {
                if (_timerAnimator != null)
                {
                    Vector3 timerScale = Vector3.one;
                    timerScale.x = 1f;
                    timerScale.y = 1f;

                    _timerAnimator.gameObject.transform.localScale = timerScale;
                }
                if (_automatedTimerDisplay != null)
                {
                    _automatedTimerDisplay.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The sound plays for every collection, but the collect animation starts here only for
        /// auto-collect plants. Manual collections animate through OnCollectClicked or the bud
        /// batches instead.
        /// </summary>
        private void OnHarvestCollectingHandler(PlantController plantController, float payoutAmount)
        {
            AudioManager.instance.PlaySound("ManualHarvest", -1, 1f);
            if (plantController.plantData.hasAutoCollect)
            {
                StartCollectAnimationState(plantController, payoutAmount);
            }
        }

        /// <summary>
        /// Arms manual collection: the timer shows ready, swipe and button become usable, and the
        /// per-harvest counters restart.
        /// </summary>
        private void OnHarvestReadyHandler(PlantController plantController, float payoutAmount)
        {
            if (_timerAnimator != null && _timerAnimator.isActiveAndEnabled)
            {
                _timerAnimator.SetTrigger("HarvestReady");
                _timerAnimator.ResetTrigger("HarvestCollected");
            }

            if (_harvestSwipeArea != null)
            {
                _harvestSwipeArea.gameObject.SetActive(true);
            }

            // Enable collect button
            if (_collectButton != null)
            {
                _collectButton.interactable = true;
            }

            _remainingPayoutToCollect = payoutAmount;
            _collectedBudCount = 0;
        }

        /// <summary>
        /// Converts the pointer to world space and builds a rectangle around it. For example, a
        /// finger at (2, 5) covers x 0.5 to 3.5 and y 4.6 to 5.4. Visible level-based buds inside
        /// that rectangle are hidden at once and sent as one batch, so each bud can be collected
        /// only once per harvest.
        /// </summary>
        public void OnDrag(PointerEventData data)
        {
            if (_animatedPlantView == null)
            {
                return;
            }

            Vector3 finger = Camera.main.ScreenToWorldPoint(data.position);
            float fingerLeftPos = finger.x - _fingerHalfWidth;
            float fingerRightPos = finger.x + _fingerHalfWidth;

            float fingerBottomPos = finger.y - _fingerHalfHeight;
            float fingerTopPos = finger.y + _fingerHalfHeight;

            int numberOfBudsVisibleBeforeThisDrag = 0;

            _currentBudsToCollect.Clear();

            foreach (Transform budTransform in _animatedPlantView.GetLevelBasedBudsLocations())
            {
                if (_animatedPlantView.isBudVisible(budTransform))
                {
                    numberOfBudsVisibleBeforeThisDrag++;
                    if (_animatedPlantView.isBudColliding(budTransform, fingerLeftPos, fingerRightPos, fingerBottomPos, fingerTopPos))
                    {
                        _currentBudsToCollect.Add(budTransform);
                        _animatedPlantView.HideBud(budTransform);
                    }
                }
            }
            if (_currentBudsToCollect.Count > 0)
            {
                StartPartialBudHarvestExplosion();
            }
        }

        /// <summary>
        /// Pays out one batch of swiped buds with loot explosions. Each batch pays initial payout /
        /// level-based bud count * batch size; for example 1000 over 10 buds with a batch of 3 pays
        /// 300. The batch is the last one when forced or once the collected count reaches the
        /// level-based bud count; that batch finishes the harvest.
        /// </summary>
        private void StartPartialBudHarvestExplosion(bool forceAsLastBatch = false)
        {
            // The first batch freezes the timer, disables the button, turns on colliders, records
            // the payout and tells the controller a manual collection started.
            if (_collectedBudCount == 0)
            {
                //Since this is the first explosion batch, we setup a couple of things
                // we disable the timer :
                if (_timerAnimator != null && _timerAnimator.isActiveAndEnabled)
                {
                    _timerAnimator.SetTrigger("HarvestCollected");
                    _timerAnimator.ResetTrigger("HarvestReady");
                }

                //disable the collect button 
                if (_collectButton != null)
                {
                    _collectButton.interactable = false;
                }
                // Start tapping detection
                SetCollidersActivity(true);

                //Store the payout to report :
                _initialPayoutToCollect = plantController.plantData.waitingPayout;

                //report also that we are manually collecting so we dont get bad values in case of a cloud refresh
                plantController.StartManualCollection();
            }

            string budExplosionAudioKey = "BudHarvest";
            List<LootExplosion.Loot> loots = new List<LootExplosion.Loot>();

            foreach (Transform t in _currentBudsToCollect)
            {
                RectTransform t_rectTransform = t as RectTransform;
                LootExplosion.Loot l = new LootExplosion.Loot();

                l.sprite = _controller.plantData.strainCardData.BudSprite;
                l.spawningWorldLocation = t.transform.position;
                l.size = new Vector2(t_rectTransform.rect.width * Mathf.Abs(t_rectTransform.localScale.x), t_rectTransform.rect.height * Mathf.Abs(t_rectTransform.localScale.y));
                loots.Add(l);
            }


            // The share uses the fixed initial payout, not the remaining one, so equal batch sizes
            // always pay equal amounts.
            float payoutFromCurrentBudsToCollect = _initialPayoutToCollect / _animatedPlantView.GetLevelBasedBudsLocations().Count * _currentBudsToCollect.Count;
            _remainingPayoutToCollect -= payoutFromCurrentBudsToCollect;

            //The amount added to the Game is temporary since we rapidly discount this value using a offset value see below (offset -partialPayoutToAdd):
            CdGameManager.Instance.userData.wallet.AddAmount(CurrencyType.Game, payoutFromCurrentBudsToCollect);

            // The negative offset of the same size hides this credit until
            // OnHarvestFullyCollectedHandler clears every stored group, which happens after the
            // whole harvest and not per batch.
            int groupId = CdGameManager.Instance.userData.wallet.AddCurrencyOffset(CurrencyType.Game, -payoutFromCurrentBudsToCollect);
            _budExplosionGroupIDs.Add(groupId);

            CdGameManager.Instance.ForceDataRefreshForPlantViewers(); //Required to show this offset correctly
            // With forceAsLastBatch false, this total decides below whether this was the final
            // batch.
            _collectedBudCount += _currentBudsToCollect.Count;
            if (!forceAsLastBatch && _collectedBudCount < _animatedPlantView.GetLevelBasedBudsLocations().Count)
            {
                // An intermediate batch plays its explosion with no callbacks; the offsets stay in
                // place until the final batch completes.
                LootExplosion.Explode(budExplosionAudioKey, payoutFromCurrentBudsToCollect, loots, _lootLayer, null, null, null, null, true, groupId);
            }
            else
            {
                // On the last batch, colliders turn off when the explosion ends, and the
                // completion callback clears all stored offsets through
                // OnHarvestFullyCollectedHandler.
                LootExplosion.Explode(budExplosionAudioKey, payoutFromCurrentBudsToCollect, loots, _lootLayer, null, null, () =>
                {
                    SetCollidersActivity(false);
                }, () => { OnHarvestFullyCollectedHandler(); }, true, groupId);

                //We disable the swipe collider since there is no bud to tap on this anymore
                if (_harvestSwipeArea != null)
                {
                    _harvestSwipeArea.gameObject.SetActive(false);
                }
                //We enable the collect button 
                if (_collectButton != null)
                {
                    _collectButton.interactable = true;
                }

                // Clearing the payouts here means the next harvest starts from values set by
                // OnHarvestReadyHandler and the next first batch.
                _initialPayoutToCollect = 0;
                _remainingPayoutToCollect = 0;

                //Report the end of manual collection effectively removing the offset and adding the final value to the user's game wallet
                plantController.ManualCollect(false);
            }

            _currentBudsToCollect.Clear();
        }

        /// <summary>
        /// Collects every bud still visible from the full bud list, not only the level-based one,
        /// and sends them as a forced last batch; if none are visible, nothing happens.
        /// </summary>
        private void OnDragEnded(PointerEventData data)
        {
            if (_animatedPlantView == null)
            {
                return;
            }

            int numberOfBudsVisibleBeforeThisDrag = 0;

            _currentBudsToCollect.Clear();

            foreach (Transform budTransform in _animatedPlantView.GetAllBudsLocations())
            {
                if (_animatedPlantView.isBudVisible(budTransform))
                {
                    numberOfBudsVisibleBeforeThisDrag++;
                    _currentBudsToCollect.Add(budTransform);
                    _animatedPlantView.HideBud(budTransform);
                }
            }

            if (_currentBudsToCollect.Count > 0)
            {
                StartPartialBudHarvestExplosion(true);
            }
        }

        /// <summary>
        /// Hides every bud and then decides whether to animate. Animation runs only on the Plants
        /// screen with no plant-screen dialog open. Another open dialog allows it only during a
        /// plot point sequence that does not block the bud harvest effect. Without animation the
        /// harvest finishes at once; with it, one loot per level-based bud carries the whole payout
        /// behind a single offset group.
        /// </summary>
        private void StartCollectAnimationState(PlantController plantController, float payoutAmount)
        {
            _animatedPlantView.HideAllBuds();

            bool playBudHarvestSound = ScreenManager.Instance.currentScreenID == ScreenID.Plants;

            if (playBudHarvestSound)
            {
                if (plantScreen.isDialogOpen)
                {
                    playBudHarvestSound = false;
                }
                else if (ScreenManager.Instance.isDialogOpen)
                {
                    // This check runs only when the screen manager reports an open dialog; with no
                    // dialog open the earlier true value stands.
                    if (PlotPointDialog.isPlotPointSequenceRunning && !PlotPointDialog.runningPlotPointSequence.blockBudHarvestingEffect)
                    {
                        playBudHarvestSound = true;
                    }
                    else
                    {
                        playBudHarvestSound = false;
                    }
                }
            }

            if (playBudHarvestSound)
            {
                SetCollidersActivity(true);

                string budExplosionAudioKey = "BudHarvest";
                List<LootExplosion.Loot> loots = new List<LootExplosion.Loot>();
                if (_animatedPlantView != null)
                {
                    foreach (Transform t in _animatedPlantView.GetLevelBasedBudsLocations())
                    {
                        RectTransform t_rectTransform = t as RectTransform;
                        LootExplosion.Loot l = new LootExplosion.Loot();

                        l.sprite = _controller.plantData.strainCardData.BudSprite;
                        l.spawningWorldLocation = t.transform.position;
                        l.size = new Vector2(t_rectTransform.rect.width * Mathf.Abs(t_rectTransform.localScale.x), t_rectTransform.rect.height * Mathf.Abs(t_rectTransform.localScale.y));
                        loots.Add(l);
                    }
                }

                // The whole payout is offset as one group, so the shown balance stays unchanged
                // until the explosion completes.
                int groupId = CdGameManager.Instance.userData.wallet.AddCurrencyOffset(CurrencyType.Game, -payoutAmount);
                _budExplosionGroupIDs.Add(groupId);

                CdGameManager.Instance.ForceDataRefreshForPlantViewers(); //Required to show this offset correctly

                LootExplosion.Explode(budExplosionAudioKey, payoutAmount, loots, _lootLayer, null, null, () =>
                {
                    SetCollidersActivity(false);
                }, () => { OnHarvestFullyCollectedHandler(); }, true, groupId);
            }
            else
            {
                OnHarvestFullyCollectedHandler();
            }
        }

        /// <summary>
        /// Clears every stored bud offset group so the credited harvest appears in the balance,
        /// refreshes plant viewers, then lets the controller finish the harvest. It runs at most
        /// once per explosion because it is the completion callback.
        /// </summary>
        private void OnHarvestFullyCollectedHandler()
        {
            foreach (int groupId in _budExplosionGroupIDs)
            {
                CdGameManager.Instance.userData.wallet.ClearCurrencyOffset(CurrencyType.Game, groupId);
            }
            _budExplosionGroupIDs.Clear();
            CdGameManager.Instance.ForceDataRefreshForPlantViewers();

            _controller.OnHarvestFullyCollectedHandler();
        }

        /// <summary>
        /// Turns all tap colliders on or off together; a null container array is ignored.
        /// </summary>
        private void SetCollidersActivity(bool activityState)
        {
            if (_collidersContainer == null)
            {
                return;
            }

            foreach (GameObject collider in _collidersContainer)
            {
                collider.SetActive(activityState);
            }
        }

        /// <summary>
        /// Maps a completion ratio to a stage and returns true only when the stage actually
        /// changes. A locked or unplanted plant always sits at stage 1. The first harvest uses ten
        /// bands of 0.1, so 0.35 gives stage 4. Later harvests start at stage 6 with five bands of
        /// 0.2, so 0.35 gives stage 7.
        /// </summary>
        private bool UpdatePlantStage(float progression, bool isFirstHarvest)
        {
            if (!plantController.plantData.isUnlock || plantController.plantData.progression == 0)
            {
                if (_currentStage != 1)
                {
                    _currentStage = 1;
                    return true;
                }
                return false;
            }

            if (isFirstHarvest)
            {
                if (progression < 0.1f)
                {
                    if (_currentStage != 1)
                    {
                        _currentStage = 1;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.2f)
                {
                    if (_currentStage != 2)
                    {
                        _currentStage = 2;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.3f)
                {
                    if (_currentStage != 3)
                    {
                        _currentStage = 3;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.4f)
                {
                    if (_currentStage != 4)
                    {
                        _currentStage = 4;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.5f)
                {
                    if (_currentStage != 5)
                    {
                        _currentStage = 5;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.6f)
                {
                    if (_currentStage != 6)
                    {
                        _currentStage = 6;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.7f)
                {
                    if (_currentStage != 7)
                    {
                        _currentStage = 7;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.8f)
                {
                    if (_currentStage != 8)
                    {
                        _currentStage = 8;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.9f)
                {
                    if (_currentStage != 9)
                    {
                        _currentStage = 9;
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (_currentStage != 10)
                    {
                        _currentStage = 10;
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                // Repeat harvests skip the early growth stages and only cycle the bud stages 6 to
                // 10.
                if (progression < 0.2f)
                {
                    if (_currentStage != 6)
                    {
                        _currentStage = 6;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.4f)
                {
                    if (_currentStage != 7)
                    {
                        _currentStage = 7;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.6f)
                {
                    if (_currentStage != 8)
                    {
                        _currentStage = 8;
                        return true;
                    }
                    return false;
                }
                else if (progression < 0.8f)
                {
                    if (_currentStage != 9)
                    {
                        _currentStage = 9;
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (_currentStage != 10)
                    {
                        _currentStage = 10;
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Ignores the tick arguments and re-reads the ratio from the controller in
        /// UpdatePlantAndTimer.
        /// </summary>
        protected virtual void RefreshTime(PlantController plantController, float completionRatio, float secondsLeft)
        {
            UpdatePlantAndTimer();
        }

        /// <summary>
        /// Updates the timer bar every call but touches stage objects only when the stage changes.
        /// A ratio of -1 empties the bar and skips the stage work. The container must hold exactly
        /// one child, the built model, whose own children are the stage objects in stage order.
        /// </summary>
        public void UpdatePlantAndTimer()
        {

            //  I N I T I A L I Z E     P l a n t    S t a g e S
            float progressions = plantController.GetHarvestCompletionRatio();
            if (progressions == -1)
            {
                _timeLeftFillingImage.fillAmount = 0;
                return;
            }

            _timeLeftFillingImage.fillAmount = progressions;

            bool hasNewStageBeenSetup = UpdatePlantStage(progressions, plantController.plantData.isFirstHarvest);

            if (hasNewStageBeenSetup)
            {
                if (_plantAnimationContainer != null)
                {
                    if (_plantAnimationContainer.childCount == 1)
                    {
                        Transform container = _plantAnimationContainer.GetChild(0);
                        if (container != null)
                        {
                            // Stage N normally activates child N - 1, so stage 3 shows child 2.
                            int stageObjectIndex = _currentStage - 1;
                            if (_currentStage >= 6 && _currentStage < 10)
                            {
                                // Buds are continuously growing during stages 6, 7, 8, 9
                                // All stage related objects would remained hidden until stage 10.
                                // Starting at stage 6, Buds are continuously growing during stages 6, 7, 8, 9
                                // They all share same overall durationwhere AnimatedPlantView script is responsible 
                                // to make them grow constantly using
                                // StartBudContinuousAnimation and StopBudContinuousAnimation 
                                stageObjectIndex = 9;
                            }
                            // Exactly one stage child stays active and all others are turned off.
                            for (int i = 0; i < container.childCount; i++)
                            {
                                Transform stageTransform = container.GetChild(i);
                                if (stageTransform != null)
                                {
                                    if (stageObjectIndex == i)
                                    {
                                        stageTransform.gameObject.SetActive(true);
                                    }
                                    else
                                    {
                                        stageTransform.gameObject.SetActive(false);
                                    }
                                }
                            }

                            if (_currentStage == 6)
                            {
                                // The 7 buds are not visible and would appear during stage 7
                                _animatedPlantView.HideAllBuds();
                            }
                            else if (_currentStage > 6)
                            {
                                // Keep all Buds that are supposed to be visible visible
                                for (int i = 6; i < _currentStage; i++)
                                {
                                    _animatedPlantView.ShowStageRelatedBuds(i);
                                }

                                if (_currentStage == 10 && progressions >= 1)
                                {
                                    // When we reach this point, we just show all the buds, stop the growing animation and move on
                                    _animatedPlantView.ShowStageRelatedBuds(10);
                                }
                                else
                                {
                                    // Start the continuous growing animation for current stage's buds :
                                    float remainingDurationBeforeFinishingCurrentStageinSec = GetStageRemainingDurationInSec();
                                    // The growing animation is given the seconds left in the
                                    // current stage, so it finishes when the next stage begins.
                                    _animatedPlantView.StartBudContinuousAnimation(_currentStage, remainingDurationBeforeFinishingCurrentStageinSec);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("PlantView.UpdatePlantAndTimer: can't find plant model for " + plantController.plantData.strainCardName);
                        }
                    }
                    else
                    {
                        // Builds a comma-separated list of child names, with "null" for missing
                        // ones, for the warning below.
                        string children = string.Empty;
                        for (int j = 0; j < _plantAnimationContainer.childCount; j++)
                        {
                            Transform child = _plantAnimationContainer.GetChild(j);
                            if (child != null)
                            {
                                children += child.gameObject.name;
                            }
                            else
                            {
                                children += "null";
                            }
                            children += ",";
                        }
                        Debug.LogWarning("PlantView.UpdatePlantAndTimer: unexpected child count [" + _plantAnimationContainer.childCount + "] [" + children + "] in animation container for " + plantController.plantData.strainCardName);
                    }
                }
                else
                {
                    Debug.LogWarning("PlantView.UpdatePlantAndTimer: Plant animation container is not defined for " + plantController.plantData.strainCardName);
                }
            }
        }

        /// <summary>
        /// Returns the seconds left in the current stage. First harvests split growDuration into
        /// tenths and later harvests into fifths. For example, a first harvest with 100 s and stage
        /// 4 gives 10 s units, 3 completed (30 s), 37 s elapsed, so 3 s remain. A later harvest
        /// with 100 s at stage 7 gives 20 s units, 1 completed, 35 s elapsed, so 5 s remain.
        /// </summary>
        private float GetStageRemainingDurationInSec()
        {
            // At a higher level, we are using TimeSpans. However, at the AnimatedPlantView leve, we are using Time in seconds. We need to convert one into the other; 
            if (plantController.plantData == null)
            {
                // Without plant data a fixed 3 seconds is used.
                return 3;
            }

            float budAppearanceDurationUnitInSec = plantController.growDuration;
            int budAppearanceDurationUnitCountAlreadyCompleted;
            float durationPerBudAppearanceUnitInSec;
            if (plantController.plantData.isFirstHarvest)
            {
                // We only update every 1/10th
                budAppearanceDurationUnitCountAlreadyCompleted = _currentStage - 1;
                durationPerBudAppearanceUnitInSec = budAppearanceDurationUnitInSec / 10;
            }
            else
            {
                // We only update every 1/5th
                budAppearanceDurationUnitCountAlreadyCompleted = _currentStage - 6;
                durationPerBudAppearanceUnitInSec = budAppearanceDurationUnitInSec / 5;
            }

            // Elapsed time runs from the plant's start time to the time service's current time,
            // converted from a TimeSpan to float seconds.
            float elapsedTotalDurationInSec = (float)(TimeService.instance.now - plantController.plantData.startTime).TotalSeconds;
            float elapsedDurationInCurrentStageInSec = elapsedTotalDurationInSec - durationPerBudAppearanceUnitInSec * budAppearanceDurationUnitCountAlreadyCompleted;
            float remainingDurationInCurrentStageInSec = durationPerBudAppearanceUnitInSec - elapsedDurationInCurrentStageInSec;

            return remainingDurationInCurrentStageInSec;
        }

        /// <summary>
        /// The buy button is enabled only when the wallet balance including offsets covers the
        /// cost, so payouts still hidden behind loot offsets cannot yet be spent.
        /// </summary>
        protected virtual void RefreshData(int pProgression, float pBreakpointProgress, float pCost, int pQuantity)
        {
            _progressionLabel.text = "x" + pProgression;
            _costLabel.text = FormattingUtilities.GetFormattedNumber(pCost, true, true, false, false, false);
            _buyButton.interactable = CdGameManager.Instance.userData.wallet.GetAmountWithOffset(CurrencyType.Game) >= pCost;
            _progressionImage.fillAmount = pBreakpointProgress;
            _buyQuantityLabel.text = string.Format("{0}", pQuantity);
        }

        public Transform GetBuyButtonContainer()
        {
            return _buyButton.transform;
        }

        /// <summary>
        /// Hides or shows the plant's UI and timer together. Showing brings the card back only for
        /// a locked or unplanted plant, while hiding always hides it. The timer-ready refresh runs
        /// in both cases.
        /// </summary>
        public void ModifyPlantUIVisibility(bool visibility)
        {
            _uiContainer.SetActive(visibility);
            _timeLeftFillingImage.transform.parent.gameObject.SetActive(visibility);
            if (visibility)
            {
                if (!plantController.plantData.isUnlock || plantController.plantData.progression == 0)
                {
                    _cardAnimator.gameObject.SetActive(true);
                }
            }
            else
            {
                _cardAnimator.gameObject.SetActive(false);
            }
            plantController.ForceRefreshForTimerReady();
        }

        /// <summary>
        /// Progress_Bar and Timer hide the parent of their label or image. Timer also forces a
        /// timer-ready refresh. Card_Details_Popup only sets the flag that gates
        /// OnCardDetailsClicked. Null references are skipped.
        /// </summary>
        public void ModifyPlantPartVisibility(PlantPart part, bool visibility)
        {
            switch (part)
            {
                case PlantPart.Buy_Button:
                    if (_buyButton != null)
                    {
                        _buyButton.gameObject.SetActive(visibility);
                    }
                    break;

                case PlantPart.Info_Panel:
                    if (_infoPopupButton != null)
                    {
                        _infoPopupButton.gameObject.SetActive(visibility);
                    }
                    break;

                case PlantPart.Progress_Bar:
                    if (_progressionLabel != null)
                    {
                        _progressionLabel.transform.parent.gameObject.SetActive(visibility);
                    }
                    break;

                case PlantPart.Timer:
                    if (_timeLeftFillingImage != null)
                    {
                        _timeLeftFillingImage.transform.parent.gameObject.SetActive(visibility);
                    }
                    plantController.ForceRefreshForTimerReady();
                    break;

                case PlantPart.Pot:
                    if (_potView != null)
                    {
                        _potView.gameObject.SetActive(visibility);
                    }
                    break;

                case PlantPart.Floating_Card:
                    if (_cardAnimator != null)
                    {
                        _cardAnimator.gameObject.SetActive(visibility);
                    }
                    break;

                case PlantPart.Card_Details_Popup:
                    _showCardDetailsPopup = visibility;
                    break;
            }
        }

        #endregion //PrivateMethods

    }
}
