/*
 * Queues crate openings and plays their rewards out one at a time. StartOpenCrate adds a closure
 * to rewardQueue, and RefreshQueue runs it only when no crate is running. The closure grants the
 * rewards through GiveRewardsToPlayer, fills _rewardItems and fires the opening-screen event.
 * Listeners then call Next once per reward; when _rewardItems is empty, Next clears
 * isRunningReward and either starts the next queued crate or fires OnAllRewardsDisplayed.
 * PresetNextCrateContent can replace the rolled contents of the next crate, and card unlocks seen
 * while granting are kept until ConsumeRecentlyUnlockedCard removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElriNix;
using SoltaVex.Services.Mentor;
using UnityEngine;

namespace QuestForBuds
{
    public class CrateManager : EtSingletonComponent<CrateManager>
    {
        /// <summary>
        /// Contents set by PresetNextCrateContent; the next GetRewardsFromCrate call uses them for
        /// whatever crate it gets, then sets this back to null.
        /// </summary>
        private BaseItem[] _preparedRewardItems;


        /// <summary>
        /// Number of rewards in the crate being opened, set when its queued closure runs; unlike
        /// RewardsLeft it does not shrink as Next pops rewards.
        /// </summary>
        public int rewardsCount = 0;

        private bool _ascend = false;
        private CdCrateData _currentCrate;
        private string _currentSource;
        private bool _isPurchaseCrate;

        /// <summary>
        /// True from the moment a queued crate starts until Next finds no rewards left; while true,
        /// RefreshQueue starts nothing, so crates open strictly one after another.
        /// </summary>
        public bool isRunningReward = false;

        #region Crate Events

        /// <summary>
        /// Fired with the crate, the ascend flag and the Game, Premium and Soft balances read
        /// before the rewards were granted, in that order.
        /// </summary>
        private EtSafeAction<CdCrateData, bool, int[]> _onDisplayCrateOpeningScreen =
            new EtSafeAction<CdCrateData, bool, int[]>();

        public EtSafeAction<CdCrateData, bool, int[]> OnDisplayCrateOpeningScreen
        {
            get
            {
                return _onDisplayCrateOpeningScreen;
            }
        }

        public event Action<CdCrateData> onCrateRewardsGiven;



        /// <summary>
        /// Fired by Next with the item, the amount GiveToPlayer returned for it and the number of
        /// rewards still left after this one.
        /// </summary>
        private EtSafeAction<BaseItem, int, int> _onDisplayReward = new EtSafeAction<BaseItem, int, int>();

        public EtSafeAction<BaseItem, int, int> OnDisplayReward
        {
            get
            {
                return _onDisplayReward;
            }
        }


        private EtSafeAction _onAllRewardsDisplayed = new EtSafeAction();

        public EtSafeAction OnAllRewardsDisplayed
        {
            get
            {
                return _onAllRewardsDisplayed;
            }
        }


        #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Rewards still to be shown, each paired with the amount GiveToPlayer returned; Next takes
        /// them from the front.
        /// </summary>
        private List<KeyValuePair<BaseItem, int>> _rewardItems = new List<KeyValuePair<BaseItem, int>>();

        public int RewardsLeft
        {
            get
            {
                return _rewardItems.Count;
            }
        }

        /// <summary>
        /// Card names reported by onNewCardFound while a crate's rewards were granted; they stay
        /// across crates until consumed.
        /// </summary>
        private HashSet<string> _cardsRecentlyUnlocked = new HashSet<string>();


        /// <summary>
        /// Prepared contents win over a roll: they are handed out once and cleared. Otherwise the
        /// crate rolls its items using the player's ascension level, read from the currency store.
        /// </summary>
        public BaseItem[] GetRewardsFromCrate(CdCrateData crateData, bool isPurchaseCrate)
        {
            // No reward if no crate data.
            if (crateData == null)
            {
                return null;
            }

            BaseItem[] returnRewardItems = null;

            if (_preparedRewardItems != null && _preparedRewardItems.Length > 0)
            {
                returnRewardItems = _preparedRewardItems;
                _preparedRewardItems = null;
            }
            else
            {
                int ascensionLevel = (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
                returnRewardItems = crateData.GetRewardItems(ascensionLevel);
            }

            return returnRewardItems;
        }

        /// <summary>
        /// Clears rewardItems first, so a null crate leaves the caller with an empty list.
        /// Otherwise each item is given to the player and added with its converted amount, then a
        /// crate-opened event and an award event are sent.
        /// </summary>
        public void GiveRewardsToPlayer(CdCrateData crateData, string crateSource, bool isPurchaseCrate, ref List<KeyValuePair<BaseItem, int>> rewardItems)
        {
            rewardItems.Clear();

            // No reward if no crate data.
            if (crateData == null)
            {
                return;
            }

            // get rewards list
            BaseItem[] baseRewardItems = GetRewardsFromCrate(crateData, isPurchaseCrate);

            // Subscribed only around the grant loop, with the matching unsubscribe right after it,
            // so only cards unlocked by this crate's items are recorded.
            CdGameManager.Instance.userData.ownedCards.onNewCardFound += HandleNewCardUnlockedEvent;

            // Give the rewards to player.
            foreach (BaseItem item in baseRewardItems)
            {
                // The source tag joins the crate source and the crate name: source "shop" and
                // crate "Gold" give "shop_Gold", while an empty source gives just "Gold".
                string source = string.Empty;
                // null check
                if (!string.IsNullOrEmpty(crateSource))
                {
                    source += crateSource + "_";
                }
                // null check
                if (crateData != null)
                {
                    source += crateData.name;
                }

                int convertedAmount = item.GiveToPlayer(source, crateSource, (crateData != null) ? crateData.name : null);

                rewardItems.Add(new KeyValuePair<BaseItem, int>(item, convertedAmount));
            }

            CdGameManager.Instance.userData.ownedCards.onNewCardFound -= HandleNewCardUnlockedEvent;

            CrateOpenedEvent crateEvent = new CrateOpenedEvent(crateData.name, crateSource, rewardItems);
            Mentor.Instance.SendEvent(crateEvent);

            // The purchase flag is passed as 1 or 0.
            AwardEvent awardEvent = new AwardEvent("crate", string.Empty, crateData.name, string.Empty, isPurchaseCrate ? 1 : 0, 0, crateSource, string.Empty);
            Mentor.Instance.SendEvent(awardEvent);
        }

        /// <summary>
        /// Logs and ignores a null crate. Otherwise it queues the opening and starts it at once if
        /// no crate is running; with alreadyGivenRewards, the given list is shown without granting
        /// anything again.
        /// </summary>
        public void StartOpenCrate(CdCrateData pCrateData, string crateSource, bool pAscend, bool isPurchaseCrate, bool alreadyGivenRewards = false, List<KeyValuePair<BaseItem, int>> givenRewards = null)
        {
            if (pCrateData == null)
            {
                Debug.LogError("CrateManager do not know how to open a crate if crate data is null.");
                return;
            }

            rewardQueue.Enqueue(
                delegate()
                {
                    isRunningReward = true;

                    _ascend = pAscend;
                    _currentCrate = pCrateData;
                    _currentSource = crateSource;
                    _isPurchaseCrate = isPurchaseCrate;

                    // Balances are read before rewards are granted, so listeners receive the
                    // amounts from before this crate.
                    int[] previousCurrencies = new int[3];
                    previousCurrencies[0] = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
                    previousCurrencies[1] = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Premium);
                    previousCurrencies[2] = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Soft);

                    if (alreadyGivenRewards)
                    {
                        // Assigns the caller's list itself, so Next removes entries from that same
                        // list as rewards are shown.
                        _rewardItems = givenRewards;
                    }
                    else
                    {
                        GiveRewardsToPlayer(_currentCrate, _currentSource, _isPurchaseCrate, ref _rewardItems);
                    }


                    // Ascension runs only after the rewards are in place.
                    if (_ascend)
                    {
                        CdGameManager.Instance.Ascend(_currentCrate.name);
                    }


                    if (onCrateRewardsGiven != null)
                    {
                        onCrateRewardsGiven(_currentCrate);
                    }

                    if (alreadyGivenRewards)
                    {
                        rewardsCount = givenRewards.Count;
                    }
                    else
                    {
                        rewardsCount = _rewardItems.Count;
                    }

                    // Fired last, once rewards are in _rewardItems, rewardsCount is set and any
                    // ascension has run.
                    _onDisplayCrateOpeningScreen.Fire(_currentCrate, _ascend, previousCurrencies);
                });

            RefreshQueue();
        }

        /// <summary>
        /// Null or empty lists are ignored, so an earlier preset stays in place; otherwise a copy
        /// of the list is stored.
        /// </summary>
        public void PresetNextCrateContent(List<BaseItem> rewardItems)
        {
            if (rewardItems == null)
            {
                return;
            }

            if (rewardItems.Count == 0)
            {
                return;
            }

            _preparedRewardItems = rewardItems.ToArray();
        }

        public Queue<Action> rewardQueue = new Queue<Action>();

        /// <summary>
        /// Starts the next queued crate unless one is running. Its callers reach it only right
        /// after an Enqueue, or when Next has seen a non-empty queue, so Dequeue has an entry to
        /// take.
        /// </summary>
        private void RefreshQueue()
        {
            if (isRunningReward)
            {
                return;
            }

            Action next = rewardQueue.Dequeue();
            next();
        }

        /// <summary>
        /// Called once per displayed reward. With rewards left, it pops the first one and fires
        /// OnDisplayReward with the count still left after it, so the last reward fires with 0; the
        /// call after that finishes the crate.
        /// </summary>
        public void Next()
        {
            if (RewardsLeft > 0)
            {
                KeyValuePair<BaseItem, int> reward = _rewardItems.First();
                _rewardItems.RemoveAt(0);

                _onDisplayReward.Fire(reward.Key, reward.Value, RewardsLeft);
            }
            else
            {
                _rewardItems.Clear();
                isRunningReward = false;

                if (rewardQueue.Count > 0)
                {
                    RefreshQueue();
                }
                else
                {
                    _onAllRewardsDisplayed.Fire();
                }
            }
        }

        /// <summary>
        /// Records the unlocked card name; a name already in the set is kept once.
        /// </summary>
        private void HandleNewCardUnlockedEvent(string name, UserCardRecord cardRecord)
        {
            if (!_cardsRecentlyUnlocked.Contains(name))
            {
                _cardsRecentlyUnlocked.Add(name);
            }
        }

        public bool IsCardRecentlyUnlocked(string name)
        {
            return _cardsRecentlyUnlocked.Contains(name);
        }

        /// <summary>
        /// Removes the name so IsCardRecentlyUnlocked returns false for it afterwards; unknown
        /// names are ignored.
        /// </summary>
        public void ConsumeRecentlyUnlockedCard(string name)
        {
            if (_cardsRecentlyUnlocked.Contains(name))
            {
                _cardsRecentlyUnlocked.Remove(name);
            }
        }
    }
}
