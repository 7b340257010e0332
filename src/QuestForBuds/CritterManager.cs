/*
 * Schedules and hands out the on-screen critter. Initialize must run once data is loaded;
 * LoadState then restores the persisted appear time, reset time and collect count, and either
 * shows a critter now or arms a TimeService trigger for ShowNewCritter. ShowNewCritter picks a
 * reward type and a weighted critter for the player's level and fires onCritterAppeared. Tapping
 * pays Game currency at once or, for the video ad type, waits for HandleVideoAdWatched or
 * HandleVideoAdDeclined. Each collect raises the collect count, which feeds the maximum appear
 * delay, and a separate reset trigger sets that count back to zero.
 */
using System;
using System.Collections.Generic;
using ElriNix;
using SoltaVex.Services;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.Time;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// This manager is used to spawn a critter every so often during gameplay, based on parameters defined in the
    /// CritterSettingsData.
    /// </summary>
    /// 
    public class CritterManager : EtSingletonComponent<CritterManager>
    {
        /// <summary>
        /// Guards Initialize so the lists and the restored state are set up once.
        /// </summary>
        private bool _initialized = false;
        private CritterReward _currentReward;
        /// <summary>
        /// Critters allowed at the current player level, filled by the settings through
        /// UpdateAvailableCritters.
        /// </summary>
        private List<CritterData> _availableCritters;
        /// <summary>
        /// Critters for the video ad reward, filled by the settings without a level argument.
        /// </summary>
        private List<CritterData> _videoAdCritters;
        /// <summary>
        /// Starts at -1 so the first UpdateAvailableCritters call always loads both lists.
        /// </summary>
        private int _previousPlayerLevel = -1;
        /// <summary>
        /// Collects since the last reset; mirrored into userData.critterCollectsSinceReset and
        /// passed to GetMaxAppearTime.
        /// </summary>
        private int _collectsSinceReset;

        /// <summary>
        /// Calls ShowNewCritter at the scheduled appear time.
        /// </summary>
        private Timer _critterAppearTimer;
        /// <summary>
        /// Calls HandleCritterResetTimerDone to zero the collect count.
        /// </summary>
        private Timer _critterResetTimer;

        /// <summary>
        /// True while a critter is shown and not yet collected or declined.
        /// </summary>
        public bool critterActive { get; private set; }
        public CritterData currentCritter { get; private set; }

        public static event Action<CritterData> onCritterAppeared;
        public static event Action<CritterReward, float> onCritterCollected;

        /// <summary>
        /// This manager is a singleton that is automatically created. Since it needs data to be created,
        /// its Initialize method must be explicitly initialized when the datamanager is loaded and and available.
        /// This is the parallel of what happens on mobile with the deck values.
        /// </summary>
        public void Initialize()
        {
            if (!_initialized)
            {
                // The lists are created before LoadState because LoadState may reach
                // UpdateAvailableCritters, which fills them.
                _availableCritters = new List<CritterData>();
                _videoAdCritters = new List<CritterData>();

                LoadState();

                _initialized = true;
            }
        }

        /// <summary>
        /// A persisted appear time that has passed shows a critter now, restoring the saved name if
        /// there is one and otherwise picking a new one. A future time re-arms the trigger for that
        /// same moment, and a missing time schedules a fresh random delay. The reset trigger is
        /// restored only when at least one collect is counted, and an overdue reset runs at once.
        /// </summary>
        private void LoadState()
        {
            DateTime now = TimeService.instance.now;
            DateTime critterAppearTime = CdGameManager.Instance.userData.critterAppearTime;
            DateTime critterResetTime = CdGameManager.Instance.userData.critterResetTime;
            _collectsSinceReset = CdGameManager.Instance.userData.critterCollectsSinceReset;
            string currentCritter = CdGameManager.Instance.userData.currentCritterName;

            // DateTime.MinValue marks an appearance that was never scheduled.
            if (critterAppearTime != DateTime.MinValue)
            {
                if (now >= critterAppearTime)
                {
                    if (String.IsNullOrEmpty(currentCritter))
                    {
                        Debug.Log("CritterManager.Initialize/LoadState: explicit call to ShowNewCritter, scheduled time is reached.");
                        ShowNewCritter();
                    }
                    else
                    {
                        LoadExistingCritter(currentCritter);
                    }
                    

                    
                    Debug.Log("Critter scheduled at " + critterAppearTime.ToString() +
                    " (now: " + now.ToString() + "). " + _collectsSinceReset +
                    " critters collected this session. Reset at " + critterResetTime.ToString());
                }
                else
                {
                    StartCritterAppearTimer(now, critterAppearTime);
                }
            }
            else
            {
                StartCritterAppearTimer();
            }

            if (_collectsSinceReset > 0)
            {
                if (critterResetTime != DateTime.MinValue)
                {
                    if (now >= critterResetTime)
                    {                        
                        HandleCritterResetTimerDone();
                    }
                    else
                    {
                        StartCritterResetTimer(now, critterResetTime);
                    }
                }
                else
                {
                    StartCritterResetTimer();
                }
            }
        }

       
        /// <summary>
        /// Loads an existing critter back into the game world
        /// </summary>
        /// <param name="currCritter">The critter name to load</param>
        private void LoadExistingCritter(string currCritter)
        {

            //This should never happen since we explicitly check for it first, but just in case.
            if (String.IsNullOrEmpty(currCritter))
            {
                return;
            }

            bool successSearch = false;
            CritterData critterToFind = null;
            
            UpdateAvailableCritters();            
            // Video ad critters are searched first. A match there is restored as a video ad only
            // if one may still be shown; otherwise a fresh critter is picked and the search ends.
            for (int i=0; i < _videoAdCritters.Count; ++i)
            {                
                critterToFind = _videoAdCritters[i];
                if (critterToFind != null && currCritter == critterToFind.name)
                {
                    if (canShowVideoAdCritter())
                    {
                        this.currentCritter = critterToFind;
                        _currentReward = CritterReward.VideoAd;
                        successSearch = true;
                    }
                    else
                    {
                        Debug.Log("CritterManager.LoadExistingCritter: explicit call to ShowNewCritter.");
                        ShowNewCritter();
                        return;
                    }
                    break;
                }
            }

            // A saved name found only among the level-filtered critters is restored with the Game
            // currency reward.
            if (!successSearch)
            {
                for (int i = 0; i < _availableCritters.Count; ++i)
                {
                    critterToFind = _availableCritters[i];
                    if (critterToFind != null && currCritter == critterToFind.name)
                    {
                        this.currentCritter = critterToFind;
                        _currentReward = CritterReward.GameCurrency;
                        successSearch = true;
                        break;
                    }
                }
            }

            //if nothing found, get a new critter.
            if (!successSearch)
            {
                ShowNewCritter();
                return;
            }            
            critterActive = true;

            if (CritterManager.onCritterAppeared != null)
            {
                CritterManager.onCritterAppeared(this.currentCritter);
            }
        }

        /// <summary>
        /// The delay is a random number of seconds between the minimum and a maximum that depends
        /// on the collect count; bounds of 60 and 300 put the appearance between one and five
        /// minutes from now.
        /// </summary>
        private void StartCritterAppearTimer()
        {
            DateTime now = TimeService.instance.now;
            DateTime critterAppearTime = now.AddSeconds(UnityEngine.Random.Range(
                ElriNix.Singleton<DataManager>.Instance.critterSettings.GetMinAppearTime(),
                ElriNix.Singleton<DataManager>.Instance.critterSettings.GetMaxAppearTime(_collectsSinceReset)));

            StartCritterAppearTimer(now, critterAppearTime);
        }

        /// <summary>
        /// Persists the end time and clears the saved critter name, so a saved empty name means a
        /// critter is only scheduled. The trigger is created on first use and amended afterwards,
        /// so one pending appearance exists at a time.
        /// </summary>
        private void StartCritterAppearTimer(DateTime startingTime, DateTime endingTime)
        {
            CdGameManager.Instance.userData.critterAppearTime = endingTime;
            CdGameManager.Instance.userData.currentCritterName = String.Empty;

            if (_critterAppearTimer == null)
            {
                _critterAppearTimer = TimeService.instance.CreateTrigger(startingTime, endingTime, ShowNewCritter, false);
            }
            else
            {
                TimeService.instance.AmendTrigger(_critterAppearTimer, startingTime, endingTime, ShowNewCritter, false, true);
            }

            Debug.Log("Critter scheduled for appearing at " + endingTime.ToString() + ". "
                + _collectsSinceReset + " critters collected this session. Reset at " 
                + CdGameManager.Instance.userData.critterResetTime.ToString());
        }

        /// <summary>
        /// Call this to make the critter show up now. Will decide what critter to show, what its the reward type will be,
        /// and will dispatch an event so that the client can display it.
        /// </summary>
        private void ShowNewCritter()
        {
            Debug.Log("CritterManager.ShowNewCritter called!");
            // The pending appear trigger is cancelled so it cannot raise a second critter after
            // this one.
            if (_critterAppearTimer != null)
            {
                TimeService.instance.CancelTrigger(ref _critterAppearTimer);
            }

            UpdateAvailableCritters();
            _currentReward = PickReward();
            currentCritter = PickCritter(_currentReward);
            if (currentCritter == null)
            {
                // Nothing can be picked for this level, so another appearance is scheduled.
                StartCritterAppearTimer();
                return;
            }
            // Saving the name lets LoadState restore this critter after a restart.
            CdGameManager.Instance.userData.currentCritterName = currentCritter.name;
            critterActive = true;
            
            if (CritterManager.onCritterAppeared != null)
            {
                CritterManager.onCritterAppeared(currentCritter);
            }
        }

        /// <summary>
        /// Rebuilds both lists only when the player level changed since the last call; the lists
        /// must already exist, so Initialize has to run first.
        /// </summary>
        private void UpdateAvailableCritters()
        {
            int currentPlayerLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);
            if (currentPlayerLevel != _previousPlayerLevel)
            {
                _previousPlayerLevel = currentPlayerLevel;
                _videoAdCritters.Clear();
                _availableCritters.Clear();
                ElriNix.Singleton<DataManager>.Instance.critterSettings.GetAvailableCritters(currentPlayerLevel, ref _availableCritters);
                ElriNix.Singleton<DataManager>.Instance.critterSettings.GetVideoAdCritters(ref _videoAdCritters);
            }
        }

        /// <summary>
        /// The video ad reward is chosen whenever one may be shown; otherwise the reward is Game
        /// currency.
        /// </summary>
        private CritterReward PickReward()
        {
            if (canShowVideoAdCritter())
            {
                return CritterReward.VideoAd;
            }

            return CritterReward.GameCurrency;
        }

        /// <summary>
        /// A video ad critter may appear when the free-crate bonus is available, at least one video
        /// ad critter exists and no recent decline blocks it. A decline blocks until the collect
        /// count moves the configured number past the count saved at the decline: declined at 2
        /// with a setting of 3 and 4 collects gives 4 - 2 = 2 &lt; 3, still blocked; at 5 collects
        /// it is allowed. An index of -1 means no decline.
        /// </summary>
        private bool canShowVideoAdCritter()
        {
            VideoAdData videoAdData = ElriNix.Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(VideoAdType.FreeCrateVideoAd);
            bool showedAdTooClose = (CdGameManager.Instance.userData.critterVideoAdDeclineAtCollectIndex > -1) &&
                                    ((CdGameManager.Instance.userData.critterCollectsSinceReset - CdGameManager.Instance.userData.critterVideoAdDeclineAtCollectIndex) <
                                    ElriNix.Singleton<DataManager>.Instance.critterSettings.GetDontShowVideoAdCritterForCount());
          
            if (VideoAdsManager.Instance.isBonusAvailable(videoAdData)  && !showedAdTooClose && _videoAdCritters.Count > 0 )
            {
                return true;
            }
            return false;           
        }

        private CritterData PickCritter(CritterReward rewardType)
        {            
            return rewardType == CritterReward.GameCurrency ? PickWeightedCritter(_availableCritters) : 
                                                              PickWeightedCritter(_videoAdCritters);            
        }

        /// <summary>
        /// Each critter's weight comes from the last levelOdds entry whose level is at most the
        /// player level. The scan stops at the first higher level, so entries are read as rising by
        /// level. Critters with no such entry weigh zero.
        /// </summary>
        private CritterData PickWeightedCritter(List<CritterData> critters)
        {
            // accumulate all critters' appropriate weight, to be used in the weighted roll below
            int weightedMaximum = 0;
            int playerLevel = (int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);

            for (int j = 0; j < critters.Count; j++)
            {
                int weightedIndex = -1;

                for (int i = 0; i < critters[j].levelOdds.Length; i++)
                {
                    if (critters[j].levelOdds[i].level <= playerLevel)
                    {
                        weightedIndex = i;
                    }
                    else
                    {
                        break;
                    }
                }

                if (weightedIndex > -1)
                {
                    weightedMaximum += critters[j].levelOdds[weightedIndex].weight;
                }
            }

            // No critter can be picked when the list is empty or every weight is zero.
            if (weightedMaximum <= 0)
            {
                return null;
            }

            // roll for a weighted critter
            int weightedValue = UnityEngine.Random.Range(1, weightedMaximum + 1);
            int cardIndex = -1;
            
            while (weightedValue > 0)
            {
                cardIndex++;

                int weightedIndex = -1;

                for (int i = 0; i < critters[cardIndex].levelOdds.Length; i++)
                {
                    if (critters[cardIndex].levelOdds[i].level <= playerLevel)
                    {
                        weightedIndex = i;
                    }
                    else
                    {
                        break;
                    }
                }

                // Zero-weight critters leave the roll unchanged and are passed over.
                if (weightedIndex > -1)
                {
                    weightedValue -= critters[cardIndex].levelOdds[weightedIndex].weight;
                }
            }

            return critters[cardIndex];
        }

        /// <summary>
        /// Call this method when the user taps the critter.
        /// </summary>
        public void HandleCritterTapped()
        {
            // Do nothing
            if (currentCritter == null)
            {
                return;
            }

            AudioManager.instance.PlaySound("CritterClaimed");

            // Game currency is paid and the critter finished at once. A video ad only raises
            // onCritterCollected, and the critter stays until the ad is watched or declined.
            switch (_currentReward)
            {
                case CritterReward.GameCurrency:
                    GiveCurrencyReward(currentCritter);
                    HandleCritterDone();
                    break;
                case CritterReward.VideoAd:
                    GiveVideoAd(currentCritter);
                    break;

            }
        }

        /// <summary>
        /// Pays the effective deck earnings per second times the critter's payoutSeconds: 2.5 per
        /// second and 40 seconds give 100 Game currency.
        /// </summary>
        public void GiveCurrencyReward(CritterData critter)
        {
            float deckEPS = CdGameManager.instance.GetEffectiveDeckEPS();
            float amountEarned = deckEPS * critter.payoutSeconds;

            CdGameManager.Instance.userData.wallet.AddAmount(CurrencyType.Game, amountEarned);

            if (CritterManager.onCritterCollected != null)
            {
                CritterManager.onCritterCollected(_currentReward, amountEarned);
            }
        }

        /// <summary>
        /// Reports the collect with an amount of 0; no currency is added here.
        /// </summary>
        public void GiveVideoAd(CritterData critter)
        {
            if (CritterManager.onCritterCollected != null)
            {
                CritterManager.onCritterCollected(_currentReward, 0.0f);
            }
        }

        /// <summary>
        /// This method is to be called when user has watched the video ad. Will give back the reward
        /// then wait for the normal course of things (time).
        /// </summary>
        public void HandleVideoAdWatched()
        {            
            // After the free crate ad plays, the critter is finished as a collect, which raises
            // the collect count and restarts the reset timer.
            VideoAdsManager.Instance.PlayAd(VideoAdType.FreeCrateVideoAd);
            HandleCritterDone();
            AudioManager.instance.PlaySound("ButtonTapped");
        }

        /// <summary>
        /// Saves the current collect count as the decline index, which canShowVideoAdCritter then
        /// uses to hold back video ad critters. It also cools down the ad and cancels the critter
        /// without counting a collect.
        /// </summary>
        public void HandleVideoAdDeclined()
        {            
            CdGameManager.Instance.userData.critterVideoAdDeclineAtCollectIndex = CdGameManager.Instance.userData.critterCollectsSinceReset;
            VideoAdsManager.Instance.CooldownAd(VideoAdType.FreeCrateVideoAd);
            HandleCritterCancelled();
            AudioManager.instance.PlaySound("CloseButton");
        }

        /// <summary>
        /// When critter has been collected, do things such as start looking for next critter spawn.
        /// </summary>
        private void HandleCritterDone()
        {
            if (currentCritter != null)
            {
                // Guard against sending an improper value to Mentor
                int appearSeconds = 0;

                //if time appear time greater than session duration, that means the appear timer wasn't done before
                if (CdGameManager.Instance.userData.critterAppearTime > DateTime.Now)
                {
                    appearSeconds = (int)Time.timeSinceLevelLoad;
                }
                else
                {
                    //only add the time sice lastAppearTime if there was already a grace period
                    appearSeconds = Mathf.Min((int)Time.timeSinceLevelLoad,
                            (int)(DateTime.Now - CdGameManager.Instance.userData.critterAppearTime).TotalSeconds);
                }
                               

                // Reports the name, the seconds figure and true for a collect. With the appear
                // time 90 seconds past and 300 seconds since level load, 90 is reported; with the
                // appear time still ahead, the seconds since level load are reported.
                CritterEvent critterEvent = new CritterEvent(currentCritter.name, appearSeconds, true);
                Mentor.Instance.SendEvent(critterEvent);
            }
            critterActive = false;
            currentCritter = null;            
            // The reset timer is pushed back on every collect, so the count resets only after a
            // full reset period with no collects. The count is raised before
            // StartCritterAppearTimer so the next delay uses the new count.
            StartCritterResetTimer();
            _collectsSinceReset++;            
            CdGameManager.Instance.userData.critterCollectsSinceReset = _collectsSinceReset;
            StartCritterAppearTimer();
        }

        /// <summary>
        /// Sends the same report as HandleCritterDone with false, but changes neither the collect
        /// count nor the reset timer.
        /// </summary>
        private void HandleCritterCancelled()
        {
            // If a video ad was cancelled, the player still can get a new critter, but the critter reset timer will not be triggered.
            if (currentCritter != null)
            {	       
	            int appearSeconds = 0;

                //if time appear time greater than session duration, that means the appear timer wasn't done before
                if (CdGameManager.Instance.userData.critterAppearTime > DateTime.Now)
                {
                    appearSeconds = (int)Time.timeSinceLevelLoad;
                }
                else
                {
                    //only add the time sice lastAppearTime if there was already a grace period
                    appearSeconds = Mathf.Min((int)Time.timeSinceLevelLoad,
                            (int)(DateTime.Now - CdGameManager.Instance.userData.critterAppearTime).TotalSeconds);
                }
				
                CritterEvent critterEvent = new CritterEvent(currentCritter.name, appearSeconds, false);
                Mentor.Instance.SendEvent(critterEvent);
            }

            critterActive = false;
            currentCritter = null;
            StartCritterAppearTimer();
        }

        /// <summary>
        /// The reset time is now plus GetResetTime minutes.
        /// </summary>
        private void StartCritterResetTimer()
        {
            DateTime now = TimeService.instance.now;
            DateTime critterResetTime = now.AddMinutes(ElriNix.Singleton<DataManager>.Instance.critterSettings.GetResetTime());

            StartCritterResetTimer(now, critterResetTime);
        }

        /// <summary>
        /// Persists the end time, then creates the reset trigger on first use or amends it
        /// afterwards.
        /// </summary>
        private void StartCritterResetTimer(DateTime startingTime, DateTime endingTime)
        {
            CdGameManager.Instance.userData.critterResetTime = endingTime;

            if (_critterResetTimer == null)
            {
                _critterResetTimer = TimeService.instance.CreateTrigger(startingTime, endingTime, HandleCritterResetTimerDone,false);
            }
            else
            {
                TimeService.instance.AmendTrigger(_critterResetTimer, startingTime, endingTime, HandleCritterResetTimerDone,false,true);
            }
        }

        /// <summary>
        /// Zeroes the collect count and clears the decline index so video ad critters may show
        /// again. A new appearance is scheduled only when no critter is on screen, so a visible
        /// critter is not replaced.
        /// </summary>
        private void HandleCritterResetTimerDone()
        {
            _collectsSinceReset = 0;
            CdGameManager.Instance.userData.critterCollectsSinceReset = _collectsSinceReset;
            CdGameManager.Instance.userData.critterVideoAdDeclineAtCollectIndex = -1;

            if (_critterResetTimer != null)
            {
                TimeService.instance.CancelTrigger(ref _critterResetTimer);
            }

            if (!critterActive)
            {
                StartCritterAppearTimer();
            }
        }
    }
}
