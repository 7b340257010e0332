/*
 * Runs the crate-opening screen from CrateManager events. HandleGetReward stores the crate, the
 * ascension flag and the starting currency amounts, then either shows the OpenCrate screen (with a
 * smoke transition for ascension crates) and waits for that transition to finish, or goes on at
 * once if that screen is already showing. Setup then gives the animated view its crate data and
 * asks CrateManager for a reward; each reward arrives through HandleGiveReward, which fills the
 * labels and opens the crate. Taps on the continue button move the animation on one step at a
 * time. When all rewards are displayed, a timer starts a fade-out, after which the screen returns
 * to the previous screen, or to Plants for ascension crates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNix;
using SoltaVex.Services.Time;
using System;

namespace QuestForBuds
{
    public class CrateOpeningScreen : ScreenBase
    {
        [Header("Settings")]
        [SerializeField]
        protected float _exitScreenDelay = 1.0f;

        [Header("References")]
        [SerializeField]
        protected GameObject _mainPanel = null;
        [SerializeField]
        protected Button _continueButton = null;
        [SerializeField]
        protected AnimatedCrateView _animatedCrateView = null;
        [SerializeField]
        protected Animator _smokeAnimation = null;
        [SerializeField]
        protected TextMeshProUGUI _rewardQuantityLabel = null;
        [SerializeField]
        protected TextMeshProUGUI _rarityLabel = null;
        [SerializeField]
        protected TextMeshProUGUI _currencyQuantityLabel = null;
        [SerializeField]
        protected TextMeshProUGUI _currencyNameLabel = null;
        [SerializeField]
        protected FadeUI _uiFadeController = null;
        [SerializeField]
        protected TextMeshProUGUI _levelLabel = null;
        [SerializeField]
        protected Image _progressionImage = null;
        [SerializeField]
        protected CrateOpeningBackgroundController _backgroundController = null;

        /// <summary>
        /// HandleGetReward fills this and the four fields below, and HandleSmokeTransitionFinished
        /// reads them once the screen is showing.
        /// </summary>
        private CdCrateData _crateData = null;
        private bool _isAscensionCrate;
        private int _initialCash;
        private int _initialGem;
        private int _initialGuano;
        /// <summary>
        /// True from the start of the exit fade-out until HandleUIFadedOut runs or a new crate's
        /// setup resets it; HandleClick drops taps while it is set.
        /// </summary>
        public bool closing { get; private set; }

        /// <summary>
        /// Non-null while an exit trigger is pending; HandleEnd checks it to decide between
        /// scheduling the exit and running it at once.
        /// </summary>
        private Timer _exitScreenTimerRequest = null;

        public override void Initialize()
        {
            base.Initialize();

            _animatedCrateView.Initialize();

            EtSingletonComponent<CrateManager>.instance.OnDisplayCrateOpeningScreen.AddListener(HandleGetReward);
            EtSingletonComponent<CrateManager>.instance.OnDisplayReward.AddListener(HandleGiveReward);
            _continueButton.onClick.AddListener(HandleClick);
        }

        /// <summary>
        /// initialCurrencies needs at least three entries, in the order cash, gem, guano.
        /// </summary>
        protected virtual void HandleGetReward(CdCrateData pCrate, bool pAscend, int[] initialCurrencies)
        {
            _crateData = pCrate;
            _isAscensionCrate = pAscend;

            _initialCash = initialCurrencies[0];
            _initialGem = initialCurrencies[1];
            _initialGuano = initialCurrencies[2];
            // Removing before adding leaves a single HandleEnd listener even when a new crate
            // arrives before HandleExitTimerDone has removed the previous one.
            EtSingletonComponent<CrateManager>.instance.OnAllRewardsDisplayed.RemoveListener(HandleEnd);
            EtSingletonComponent<CrateManager>.instance.OnAllRewardsDisplayed.AddListener(HandleEnd);
            // A null card gives the crate-level background; HandleGiveReward refreshes it again
            // with each card reward.
            _backgroundController.Refresh(_isAscensionCrate, null);

            if (EtSingletonComponent<ScreenManager>.Instance.currentScreenID != ScreenID.OpenCrate)
            {
                // One-shot subscription: HandleSmokeTransitionFinished removes itself, so later
                // screen transitions don't rerun this setup.
                EtSingletonComponent<ScreenManager>.Instance.onScreenTransitionFinished += HandleSmokeTransitionFinished;

                if (_isAscensionCrate)
                {
                    EtSingletonComponent<ScreenManager>.Instance.ShowScreen(ScreenID.OpenCrate, ScreenManager.ScreenTransitionType.Smoke);
                }
                else
                {
                    EtSingletonComponent<ScreenManager>.Instance.ShowScreen(ScreenID.OpenCrate);
                }
            }
            else
            {
                // With OpenCrate already showing there is no transition to wait for, so setup runs
                // directly with the current screen ids.
                HandleSmokeTransitionFinished(EtSingletonComponent<ScreenManager>.instance.previousScreenID, EtSingletonComponent<ScreenManager>.instance.currentScreenID);
            }
        }
        
        public void GetNextReward()
        {
            EtSingletonComponent<CrateManager>.instance.Next();
        }

        protected void HandleSmokeTransitionFinished(ScreenID previousScreenID, ScreenID currentScreenID)
        {
            _uiFadeController.FadeIn(false);
            // FadeIn(false) cancels a closing fade-out, so its HandleUIFadedOut never comes.
            _uiFadeController.onFadedOut -= HandleUIFadedOut;
            // Reset here so taps work for the new crate even when it interrupted the previous
            // crate's exit.
            closing = false;
            _mainPanel.SetActive(true);
            // Crate data and starting currencies go to the view before the first reward is
            // requested.
            _animatedCrateView.SetCrateData(_crateData, _initialCash, _initialGem, _initialGuano);

            GetNextReward();

			if (_isAscensionCrate)
			{
				_smokeAnimation.SetTrigger("TransitionOut");
			}

            EtSingletonComponent<ScreenManager>.Instance.onScreenTransitionFinished -= HandleSmokeTransitionFinished;

            EtSingletonComponent<ScreenManager>.Instance.HideHud();

            EtSingletonComponent<ScreenManager>.Instance.ShowSmokeOverlay(false);
        }
        
        /// <summary>
        /// Each accepted tap locks input and does one step: it jumps an opening or flying reward to
        /// its end, releases a reward that is waiting on screen, or asks the view for the next
        /// reward. HandleEnd unlocks input again.
        /// </summary>
        protected virtual void HandleClick()
        {
            if (!closing && !_animatedCrateView.isIgnoreInput)
            {
                _animatedCrateView.SetIgnoreInput(true);
				
                if (_animatedCrateView.isOpening || _animatedCrateView.isRewardGoingToTarget)
                {
                    _animatedCrateView.ForceOpen();
                }
                else if (_animatedCrateView.isWaitingForInput)
                {
                    _animatedCrateView.SetWaitingForInput(false);
                    _animatedCrateView.TriggerRewardGoToTarget();
                }
                else
                {
                    _animatedCrateView.GetNextReward();
                }
            }
        }

        /// <summary>
        /// Fills the labels for one reward. Quantities get a "*" prefix, and the currency label
        /// uses the formatted number. Then it branches on item type; only currency and card items
        /// open the crate.
        /// </summary>
        protected virtual void HandleGiveReward(BaseItem pRewardItem, int pQuantity, int pRewardsLeft)
        {
            _rewardQuantityLabel.text = "*" + pQuantity;
            _rarityLabel.text = string.Empty;
            _currencyNameLabel.text = (pRewardItem.Name + "!").ToUpper();
            _currencyQuantityLabel.text = "*" + FormattingUtilities.GetFormattedNumber(pQuantity, true).ToString();

            switch (pRewardItem.ItemType)
            {
                case ItemType.Currency:
                    GiveCurrency(pRewardItem as CdCurrencyItem);
                    break;
                case ItemType.Card:
					CardItem card = pRewardItem as CardItem;
					_rarityLabel.text = card.Card.Rarety.ToString().ToUpper();

					UserCardRecord cardRecord = CdGameManager.Instance.userData.ownedCards.GetData(card.Card.name);
					
					// -1 marks an unknown requirement; the progress bar is then left as it was.
					int nbCardsRequired = -1;
					CardType? type = CardManager.CardTypeFromCard(card.Card);
					
					if (type != null)
					{
						var cardStats = CdDatabaseDataProvider.Instance.GetCardsProgression((CardType)type).GetStats(card.Card.Rarety, cardRecord.level);
						if (cardStats != null)
						{
							nbCardsRequired = cardStats.NbCards;
						}
					}
					
					if (_progressionImage != null && nbCardsRequired > 0)
					{
						// Shows how far the owned count is toward the cards the stats require,
						// e.g. 3 owned with 10 required gives a fill of 0.3.
						_progressionImage.fillAmount = (float)cardRecord.count / (float)nbCardsRequired;
					}
					
					// A record at level 0 is shown as level 1.
					if (cardRecord.level == 0)
					{
						_levelLabel.text = "1";
					}
					else
					{
						_levelLabel.text = cardRecord.level.ToString();
					}

                    _backgroundController.Refresh(_isAscensionCrate, card);
					
					GiveCard(pRewardItem as CardItem, cardRecord);
                    break;
            }
        }

        protected void GiveCurrency(CdCurrencyItem pCurrencyItem)
        {
            // Indexed by the enum's integer value, so BackgroundColors needs an entry for every
            // CurrencyType that can be rewarded.
            _currencyNameLabel.color = CdDatabaseDataProvider.Instance.CurrenciesData.BackgroundColors[(int)pCurrencyItem.CurrencyType];
            _animatedCrateView.SetCurrencyData(pCurrencyItem.CurrencyType, pCurrencyItem.QuantityMin);
            _animatedCrateView.OpenCrate();
        }

        protected void GiveCard(CardItem pCard, UserCardRecord cardLevelData)
        {
            _animatedCrateView.SetCardData(pCard.Card, cardLevelData);
            _animatedCrateView.OpenCrate();
        }

        public void HandleRewardGoingToTarget()
        {
            _backgroundController.HandleRewardGoingToTarget();
        }

        /// <summary>
        /// The first call schedules the exit after _exitScreenDelay and unlocks input. A call that
        /// comes while that trigger is still pending runs its callback at once, so the exit does
        /// not wait for the delay.
        /// </summary>
        protected virtual void HandleEnd()
        {
            if (_exitScreenTimerRequest == null)
            {
                DateTime now = DateTime.Now;
                DateTime toDate = now.AddSeconds(_exitScreenDelay);
                // With the default delay of 1.0, the trigger fires one second after now.
                _exitScreenTimerRequest = TimeService.instance.CreateTrigger(now, toDate, HandleExitTimerDone);
                _animatedCrateView.SetIgnoreInput(false);
            }
            else
            {
                _exitScreenTimerRequest.callback.Invoke();
            }
        }

        protected virtual void HandleExitTimerDone()
        {
            // Cancelling stops a pending trigger from firing again after an early exit. Clearing
            // the field lets the next crate's HandleEnd schedule a new one.
            if (_exitScreenTimerRequest != null)
            {
                TimeService.instance.CancelTrigger(ref _exitScreenTimerRequest);
                _exitScreenTimerRequest = null;
            }

            // Stops late all-rewards events from restarting the exit; HandleGetReward subscribes
            // it again for the next crate.
            EtSingletonComponent<CrateManager>.instance.OnAllRewardsDisplayed.RemoveListener(HandleEnd);

            // HandleUIFadedOut removes this subscription itself, and HandleSmokeTransitionFinished
            // removes it if a new crate interrupts the fade.
            _uiFadeController.onFadedOut += HandleUIFadedOut;
            _uiFadeController.FadeOut();
            closing = true;
        }

        protected virtual void HandleUIFadedOut()
        {
            _uiFadeController.onFadedOut -= HandleUIFadedOut;
            // Navigation only happens if the crate screen is still current; in every case closing
            // is cleared at the end.
            if (EtSingletonComponent<ScreenManager>.Instance.currentScreenID == ScreenID.OpenCrate)
            {
                ScreenManager.ScreenTransitionType transitionType = ScreenManager.ScreenTransitionType.None;
                ScreenID nextScreenID = EtSingletonComponent<ScreenManager>.Instance.previousScreenID;

                // Ascension crates clear the toolbar selection and drop to Plants; other crates
                // bring back the HUD hidden during setup and return to the previous screen with no
                // transition.
                if (_isAscensionCrate)
                {
                    EtSingletonComponent<ToolbarView>.Instance.Unselect();
                    nextScreenID = ScreenID.Plants;
                    transitionType = ScreenManager.ScreenTransitionType.DropToEarth;
                }
                else
                {
                    EtSingletonComponent<ScreenManager>.Instance.ShowHud();
                }

                EtSingletonComponent<ScreenManager>.instance.ShowScreen(nextScreenID, transitionType);
            }

            closing = false;
        }
    }
}
