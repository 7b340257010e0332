/*
 * Drives the booted game's idle loop through its real controllers, buttons and events, and asserts
 * on cash, plant data and UI state. Each test boots through the base class, sets plant data or the
 * wallet directly, then advances frames with Engine.Run, or real time with RunSeconds and
 * RunUntilReal. Grow time is skipped by pushing a plant's harvest start into the past instead of
 * waiting. Private fields are read by reflection and scene objects are found by child name, so
 * renaming a serialized field or child object breaks these lookups. Tests that check persistence
 * wait for the local save before relaunching.
 */
using System;
using System.Linq;
using System.Reflection;
using QuestForBuds;
using SoltaVex.Services.Time;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The idle loop: ticks, buying levels, growing, hand harvest, the all-plants reward, trimmers, the plant
    /// reset on ascending, the plot points' plant actions, and the TimeService through its callers.</summary>
    public class PlantTests : BootedGameTestBase
    {
        static UserWallet Wallet { get { return Game.userData.wallet; } }
        static float Cash { get { return Wallet.GetAmount(CurrencyType.Game); } }
        static PlantController Plant(DeckSlot slot) { return PlantController.GetControllerByDeckSlot(slot); }
        /// <summary>
        /// Searches the plants screen's children, inactive ones included, for the view whose
        /// controller sits in the slot; Single throws unless exactly one view matches.
        /// </summary>
        static PlantView View(DeckSlot slot)
        {
            return ScreenManager.Instance.plantsScreen.GetComponentsInChildren<PlantView>(true).Single(v => v.plantController.deckSlot == slot);
        }
        /// <summary>
        /// The name is passed to Transform.Find, so it can also be a child path such as
        /// "_hiringShortcutButton/_button".
        /// </summary>
        static Button Btn(Component owner, string field) { return owner.transform.Find(field).GetComponent<Button>(); }
        static object Field(object o, string name)
        {
            // With only Instance and NonPublic flags, public fields are not found and GetField
            // returns null, so the GetValue call then throws.
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>Lets the running harvest's time pass by moving its start back (the clock is DateTime.Now).</summary>
        static void Elapse(PlantController pc, double seconds) { pc.plantData.startTime = pc.plantData.startTime.AddSeconds(-seconds); }

        /// <summary>Puts a plant at a level with its pot unlocked and a harvest just started, as earlier purchases leave it.</summary>
        static void SetLevel(DeckSlot slot, int level)
        {
            PlantData data = Plant(slot).plantData;
            data.isUnlock = true;
            data.progression = level;
            // Restarting the harvest at now leaves Elapse as the only thing that moves the plant's
            // progress in a test.
            data.startTime = DateTime.Now;
        }

        /// <summary>
        /// Counts OnTick calls per slot and records Slot1's ratio, first with nothing planted, then
        /// half grown, then after the tick is ended.
        /// </summary>
        [Fact]
        public void IdleTickDrivesEveryPlantControllerOncePerFrameUntilEnded()
        {
            Boot();
            // Indexed by the slot's integer value, so five counters fit only while the DeckSlot
            // values run 0 to 4.
            int[] ticks = new int[5];
            float lastRatio = 0;
            foreach (var pc in Game.plantControllers) pc.OnTick.AddListener((c, ratio, left) => { ticks[(int)c.deckSlot]++; if (c.deckSlot == DeckSlot.Slot1) lastRatio = ratio; });
            Engine.Run(3);
            Assert.All(ticks, n => Assert.Equal(3, n));
            Assert.Equal(-1f, lastRatio);                      // nothing planted: no harvest runs

            Btn(View(DeckSlot.Slot1), "_buyButton").onClick.Invoke();
            // Half the grow duration has passed, so one frame should report about 0.5; the range
            // allows for the frame's own time.
            Elapse(Plant(DeckSlot.Slot1), Plant(DeckSlot.Slot1).growDuration / 2);
            Engine.Run(1);
            Assert.InRange(lastRatio, 0.45f, 0.6f);

            CdIdleCollectionManager.Instance.EndTick();
            Engine.Run(3);
            // Three ticks plus the one at half growth give 4, so the three frames after EndTick
            // added none.
            Assert.All(ticks, n => Assert.Equal(4, n));
        }

        /// <summary>
        /// Walks the first seed purchase, a second level and a refused third level from the boot
        /// wallet.
        /// </summary>
        [Fact]
        public void BuyButtonPlantsTheSeedSpendsCashUnlocksTheNextPotAndNeedsTheCost()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            int reached = 0;
            pc.onUpgrade += (c, level) => reached = level;
            Button buy = Btn(View(DeckSlot.Slot1), "_buyButton");
            Assert.True(buy.interactable);                     // 50 cash against a 20 seed

            buy.onClick.Invoke();
            Assert.Equal(1, reached);
            Assert.Equal(1, pc.plantData.progression);
            // 50 − 20 = 30 left, and the 20 spent is also recorded under InvestedCash.
            Assert.Equal(30f, Cash);
            Assert.Equal(20f, Wallet.GetAmount(CurrencyType.InvestedCash));
            Assert.True(pc.plantData.isFirstHarvest);
            Assert.InRange((DateTime.Now - pc.plantData.startTime).TotalSeconds, 0, 5);
            // Only the next pot is opened by the first purchase; Slot3 stays locked.
            Assert.True(Plant(DeckSlot.Slot2).plantData.isUnlock);
            Assert.False(Plant(DeckSlot.Slot3).plantData.isUnlock);

            buy.onClick.Invoke();                              // level 2 costs 20 × 1.15
            Assert.Equal(2, pc.plantData.progression);
            // 20 × 1.15 = 23 and 30 − 23 = 7; precision 3 absorbs float rounding.
            Assert.Equal(7f, Cash, 3);
            Assert.False(buy.interactable);                    // level 3 costs 26.45

            // The click is raised even though the button is disabled, so the unchanged level and
            // cash show the purchase refuses itself when cash is short.
            buy.onClick.Invoke();
            Assert.Equal(2, pc.plantData.progression);
            Assert.Equal(7f, Cash, 3);
        }

        /// <summary>
        /// Level 9 to 10 crosses the first threshold and pays a baggie; 10 to 11 pays nothing; 99
        /// to 100 pays nothing because 100 is the last threshold.
        /// </summary>
        [Fact]
        public void CrossingABreakpointGivesItsBaggieUntilTheLastThreshold()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            SetLevel(DeckSlot.Slot1, 9);
            // Plenty of cash so the upgrade cost never blocks the level change under test.
            Wallet.SetAmount(CurrencyType.Game, 100000);
            BaseItem[] baggie = null;
            pc.plantData.onBaggieRewardsReady += (d, items) => baggie = items;
            float guano = Wallet.GetAmount(CurrencyType.Soft);

            pc.Upgrade();
            Assert.Equal(10, pc.plantData.progression);
            // The next breakpoint index moves from 0 to 1 once 10 is passed.
            Assert.Equal(1, pc.plantData.NextBreakpoint);
            Assert.NotNull(baggie);
            Assert.InRange(Wallet.GetAmount(CurrencyType.Soft) - guano, 1, 3);   // Baggie Guano: 1..3

            baggie = null;
            pc.Upgrade();                                      // 11: no threshold crossed
            Assert.Null(baggie);

            // baggie stays null from the reset above, so a null after this upgrade proves no event
            // was raised at 100.
            SetLevel(DeckSlot.Slot1, 99);
            Wallet.SetAmount(CurrencyType.Game, 1e9f);
            pc.Upgrade();                                      // 100 is the last threshold: -1, no baggie
            Assert.Equal(-1, pc.plantData.NextBreakpoint);
            Assert.Null(baggie);
        }

        /// <summary>
        /// Without auto-collect a finished harvest is held as waitingPayout; turning auto-collect
        /// on pays it and later catches up on several missed harvests in one tick.
        /// </summary>
        [Fact]
        public void HarvestWaitsForThePlayerWithoutAutoCollectAndIsCollectedWithIt()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            Btn(View(DeckSlot.Slot1), "_buyButton").onClick.Invoke();
            float payout = pc.plantData.GetEffectivePayout(1), cash = Cash;
            Assert.Equal(20f, payout);                         // (10 × ascension 1 + 10 × hydro 1) at level 1
            Assert.Equal(5f, pc.growDuration);                 // Blue Dream's base speed at card level 1
            int ready = 0, collected = 0;
            pc.onHarvestReady += (c, p) => ready++;
            pc.onHarvestCollected += c => collected++;

            Elapse(pc, pc.growDuration + 0.5);
            // Five frames but one ready event: the harvest stays waiting instead of re-firing
            // every frame.
            Engine.Run(5);
            Assert.Equal(1, ready);
            Assert.Equal(payout, pc.plantData.waitingPayout);
            Assert.Equal(1f, pc.GetHarvestCompletionRatio());
            Assert.Equal(0f, pc.GetSecondsLeftBeforeHarvest());
            Assert.Equal(cash, Cash);                          // it waits for the player
            Assert.True(Btn(View(DeckSlot.Slot1), "_collectButton").interactable);

            pc.plantData.hasAutoCollect = true;                // what a trimmer with harvest automation sets
            Engine.Run(1);
            // One frame with auto-collect is enough to pay the held payout.
            Assert.Equal(cash + payout, Cash);
            Assert.False(pc.plantData.isHarvestWaiting);
            Assert.False(pc.plantData.isFirstHarvest);

            // Away for 3.5 harvests: three are paid, the fourth keeps its half-grown time.
            Elapse(pc, pc.growDuration * 3.5);
            Engine.Run(1);
            // Four payouts: the one collected above plus three from the 3.5 grow durations; the
            // leftover half harvest is not paid.
            Assert.Equal(cash + 4 * payout, Cash);
            Assert.Equal(2, collected);                        // one collection per tick, whatever it holds
            // The half harvest survives as about 0.5 completion rather than being reset to zero.
            Assert.InRange(pc.GetHarvestCompletionRatio(), 0.45f, 0.6f);
        }

        /// <summary>
        /// The auto-collected payout is credited, and after a second the displayed amount with
        /// offset matches the wallet again.
        /// </summary>
        [Fact]
        public void AutoHarvestOnThePlantsScreenShowsItsPayoutOnceTheBudExplosionLands()
        {
            Boot();
            FinishTutorial();                                  // no dialog over the Plants screen: the explosion plays
            PlantController pc = Plant(DeckSlot.Slot1);
            Btn(View(DeckSlot.Slot1), "_buyButton").onClick.Invoke();
            pc.plantData.hasAutoCollect = true;
            // Cash is read after the purchase so only the 20 harvest payout is compared.
            float cash = Cash;
            Elapse(pc, pc.growDuration + 0.5);
            Engine.RunSeconds(1);
            Assert.Equal(cash + 20f, Cash);
            Assert.Equal(Cash, Wallet.GetAmountWithOffset(CurrencyType.Game));   // the held-back payout is shown again
        }

        /// <summary>
        /// A waiting harvest is paid once by the collect button, which raises OnManualHarvest and
        /// starts the next cycle; a second click has nothing to pay.
        /// </summary>
        [Fact]
        public void CollectButtonPaysTheWaitingHarvestOnceAndStartsTheNextCycle()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            Btn(View(DeckSlot.Slot1), "_buyButton").onClick.Invoke();
            int manualHarvests = 0;
            Action onManual = () => manualHarvests++;
            // The messenger is reached through its type, so the listener would outlive this test;
            // the finally block removes it even when an assert fails.
            ElriNix.EtMessenger.AddListener(E_CdEventType.OnManualHarvest.ToString(), onManual);
            try
            {
                // One second past grow and one frame leaves the harvest waiting, since
                // auto-collect is off.
                Elapse(pc, pc.growDuration + 1);
                Engine.Run(1);
                float cash = Cash;

                Button collect = Btn(View(DeckSlot.Slot1), "_collectButton");
                collect.onClick.Invoke();
                Assert.Equal(cash + 20f, Cash);
                Assert.Equal(1, manualHarvests);
                Assert.False(pc.plantData.isHarvestWaiting);
                Assert.InRange(pc.GetHarvestCompletionRatio(), 0f, 0.2f);   // the next cycle runs

                collect.onClick.Invoke();
                // Two more frames confirm the second click queued no later payment.
                Engine.Run(2);
                Assert.Equal(cash + 20f, Cash);
                Assert.Equal(1, manualHarvests);
            }
            finally { ElriNix.EtMessenger.RemoveListener(E_CdEventType.OnManualHarvest.ToString(), onManual); }
        }

        /// <summary>
        /// The all-plants reward pays only when the last plant below level 10 reaches it, as deck
        /// EPS × 60 s × the card and player level factors.
        /// </summary>
        [Fact]
        public void LastPlantReachingABreakpointPaysTheAllPlantsReward()
        {
            Boot();
            // Slot1 and Slot5 sit at 9 and every other slot at 10, so two upgrades are needed
            // before all plants reach 10.
            foreach (DeckSlot slot in Enum.GetValues(typeof(DeckSlot))) SetLevel(slot, slot == DeckSlot.Slot1 || slot == DeckSlot.Slot5 ? 9 : 10);
            Wallet.SetAmount(CurrencyType.Game, 100000);
            int rewarded = 0;
            // Every plant's data is subscribed, so the test does not depend on which one raises
            // the reward.
            foreach (var pc in Game.plantControllers) pc.plantData.onPlantsOverallLevelRewardReady += (d, amount) => rewarded += amount;

            Plant(DeckSlot.Slot1).Upgrade();
            Assert.Equal(0, rewarded);                         // Slot5 is still below 10

            // Cash and the upgrade cost are read before Upgrade changes Slot5's level.
            float before = Cash, cost = Plant(DeckSlot.Slot5).plantData.strainCardData.GetTotalCost(10, 10);
            Plant(DeckSlot.Slot5).Upgrade();
            // With both level factors at 1 this is deck EPS × 60, truncated to an int.
            int expected = (int)(Game.GetEffectiveDeckEPS() * 60f * 1 * 1);   // 60 s at card level 1, player level 1
            Assert.True(expected > 0);
            Assert.Equal(expected, rewarded);
            // Greater or equal, because the baggie for crossing 10 can add more cash.
            Assert.True(Cash >= before - cost + expected);     // credited, beside the baggie's cash
        }

        /// <summary>
        /// Hiring a trimmer through the plant view's shortcut charges its cost once, turns on
        /// auto-collect, stretches grow time and is kept after a relaunch.
        /// </summary>
        [Fact]
        public void HireShortcutHiresTheTrimmerOnceChargesItsCostAndAutomatesThePlant()
        {
            Boot();
            Wallet.AddAmount(CurrencyType.PlayerXp, 10);       // level 2 unlocks trimmers
            // Trimmers must be owned cards as well as within the player's level.
            Game.userData.ownedCards.FirstTimeUnlock("Stoner Steve");
            PlantController pc = Plant(DeckSlot.Slot1);
            Btn(View(DeckSlot.Slot1), "_buyButton").onClick.Invoke();
            int hired = 0;
            pc.onTrimmerHired += c => hired++;
            var steve = (PlantManagerData)CdDatabaseDataProvider.Instance.GetCard(CardType.PlantManager, "Stoner Steve");
            Assert.Equal(20f, steve.HiringCost());             // Blue Dream's base cost × 1

            Wallet.SetAmount(CurrencyType.Game, 19);
            Button shortcut = View(DeckSlot.Slot1).transform.Find("_hiringShortcutButton/_button").GetComponent<Button>();
            // The shortcut's visibility follows the wallet at once, with no frame run.
            Assert.False(shortcut.gameObject.activeSelf);      // 19 < 20 hides it
            // With 19 cash a direct Hire also does nothing, so no hire event is raised.
            steve.Hire();
            Assert.Equal(0, hired);

            Wallet.SetAmount(CurrencyType.Game, 30);
            Assert.True(shortcut.gameObject.activeSelf, "shortcut shown");
            shortcut.onClick.Invoke();
            Assert.Equal(1, hired);
            // 30 − 20 = 10.
            Assert.Equal(10f, Cash);
            Assert.True(pc.plantData.hasAutoCollect, "auto");
            Assert.True(steve.isHired(), "hired");
            Assert.Equal(6f, pc.growDuration, 3);              // timer speed 1.2 slows the plant by 20 %
            Assert.DoesNotContain(steve, CardManager.Instance.availableTrimmers);

            // A second hire of the same trimmer neither raises the event nor charges again.
            steve.Hire();
            Assert.Equal(1, hired);
            Assert.Equal(10f, Cash);

            // The save must finish before Relaunch, or the reloaded plant would not show the hire.
            WaitForLocalSave();
            Relaunch();                                        // the hire is saved
            Assert.True(Plant(DeckSlot.Slot1).plantData.isManagerHired(steve));
        }

        /// <summary>
        /// The available list holds owned trimmers whose plants are planted, sorted by cost, while
        /// defaultTrimmer names one to show when none is available.
        /// </summary>
        [Fact]
        public void TrimmerListShowsUnlockedTrimmersByCostAndTheDefaultOne()
        {
            Boot();
            // The lists are rebuilt only on refresh, so each check refreshes first.
            CardManager.Instance.RefreshAvailableTrimmers();
            Assert.Empty(CardManager.Instance.availableTrimmers);
            Assert.Equal("Stoner Steve", CardManager.Instance.defaultTrimmer.name);   // the first above the level
            Wallet.AddAmount(CurrencyType.PlayerXp, 10);       // level 2: both within level, records locked
            CardManager.Instance.RefreshAvailableTrimmers();
            Assert.Empty(CardManager.Instance.availableTrimmers);
            Assert.Equal("Trimmer Tina", CardManager.Instance.defaultTrimmer.name);   // the last locked one
            Game.userData.ownedCards.FirstTimeUnlock("Stoner Steve");
            Game.userData.ownedCards.FirstTimeUnlock("Trimmer Tina");
            SetLevel(DeckSlot.Slot5, 1);                       // Sour Diesel: Tina's, 40
            SetLevel(DeckSlot.Slot1, 1);                       // Blue Dream: Steve's, 20
            CardManager.Instance.RefreshAvailableTrimmers();
            // Steve comes before Tina by cost, 20 against 40, even though Slot5 was levelled
            // first.
            Assert.Equal(new[] { "Stoner Steve", "Trimmer Tina" }, CardManager.Instance.availableTrimmers.Select(t => t.name));
            Assert.Equal("Stoner Steve", CardManager.Instance.cheapestTrimmerToHire.name);

            ScreenManager.Instance.ShowScreen(ScreenID.Trimmers, ScreenManager.ScreenTransitionType.None);
            // The screen is shown with no transition and given three frames before its state is
            // checked.
            Engine.Run(3);
            Assert.Equal(ScreenID.Trimmers, ScreenManager.Instance.currentScreenID);
            CardManager.Instance.cheapestTrimmerToHire.Hire();      // onTrimmerHired refreshes the list
            Assert.Equal(new[] { "Trimmer Tina" }, CardManager.Instance.availableTrimmers.Select(t => t.name));
        }

        /// <summary>
        /// Ascending returns every plant to level 0 with no trimmer, auto-collect or running
        /// harvest, yet unlocked pots stay unlocked.
        /// </summary>
        [Fact]
        public void AscendResetsEveryPlantButKeepsItsPot()
        {
            Boot();
            Wallet.AddAmount(CurrencyType.PlayerXp, 10);
            Game.userData.ownedCards.FirstTimeUnlock("Stoner Steve");
            SetLevel(DeckSlot.Slot1, 12);
            SetLevel(DeckSlot.Slot2, 3);
            Wallet.SetAmount(CurrencyType.Game, 1000);
            ((PlantManagerData)CdDatabaseDataProvider.Instance.GetCard(CardType.PlantManager, "Stoner Steve")).Hire();
            Assert.True(Plant(DeckSlot.Slot1).plantData.hasAutoCollect);

            Game.Ascend("Wooden Crate");
            foreach (var pc in Game.plantControllers)
            {
                Assert.Equal(0, pc.plantData.progression);
                Assert.False(pc.plantData.hasAutoCollect);
                Assert.Empty(pc.plantData.GetHiredManager());
                // −1 means no harvest is running.
                Assert.Equal(-1f, pc.GetHarvestCompletionRatio());
            }
            Assert.True(Plant(DeckSlot.Slot1).plantData.isUnlock);
            Assert.True(Plant(DeckSlot.Slot2).plantData.isUnlock);
            float cash = Cash;
            // Three frames add no cash, so no plant produces after ascending.
            Engine.Run(3);
            Assert.Equal(cash, Cash);                          // nothing grows until planted again
        }

        /// <summary>
        /// Runs two plot point actions as coroutines: a temporary grow time override for one
        /// harvest, and a wait for a set number of plant upgrades that blocks dialog taps
        /// meanwhile.
        /// </summary>
        [Fact]
        public void PlotPointActionsSpeedUpAPlantAndWaitForPlantUpgrades()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            SetLevel(DeckSlot.Slot1, 1);
            SetLevel(DeckSlot.Slot2, 1);
            Wallet.SetAmount(CurrencyType.Game, 1000);
            // The dialog sits on a bare GameObject; the actions only need its component.
            var dialog = new GameObject("plot point").AddComponent<PlotPointDialog>();

            var speedUp = ScriptableObject.CreateInstance<SoltaVex.PlotPoints.Actions.Overlay.SpeedUpPlant>();   // Slot1, 7 s
            Game.StartCoroutine(speedUp.Perform(dialog));
            Engine.Run(2);
            Assert.Equal(7f, pc.growDuration);
            // Past the 7 s override, one auto-collected harvest ends it and grow time returns to
            // Blue Dream's 5 s.
            Elapse(pc, 7.5);
            pc.plantData.hasAutoCollect = true;
            Engine.Run(1);
            Assert.Equal(5f, pc.growDuration);                 // the override ends with that harvest

            var wait = ScriptableObject.CreateInstance<SoltaVex.PlotPoints.Actions.Overlay.WaitForAnyPlantUpgradeCount>();
            // The private _count is set to 2 by reflection, so two upgrades are needed to finish
            // the wait.
            typeof(SoltaVex.PlotPoints.Actions.Overlay.WaitForAnyPlantUpgradeCount).GetField("_count", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wait, 2);
            bool done = false;
            Game.StartCoroutine(Then(wait.Perform(dialog), () => done = true));
            Engine.Run(2);
            var taps = (CanvasGroup)Field(dialog, "_dialogGroup");
            Assert.False(taps.interactable);                   // taps blocked while it waits
            pc.Upgrade();
            Engine.Run(2);
            Assert.False(done);
            // The first upgrade was on Slot1, so completion here shows upgrades are counted across
            // plants.
            Plant(DeckSlot.Slot2).Upgrade();                   // counts across plants
            Engine.Run(2);
            Assert.True(done, "done");
            Assert.True(taps.interactable);
        }

        /// <summary>
        /// Yielding the inner routine lets it run to completion before after is called, which marks
        /// when a Perform coroutine has ended.
        /// </summary>
        static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>
        /// A watched grow-time ad halves grow time while its window lasts, and the plants screen's
        /// bonus timer ends the effect when the window closes.
        /// </summary>
        [Fact]
        public void GrowDurationAdHalvesGrowTimeUntilThePlantsScreenTimerEndsIt()
        {
            Boot();
            PlantController pc = Plant(DeckSlot.Slot1);
            SetLevel(DeckSlot.Slot1, 1);
            var adData = VideoAdsManager.Instance.growDurationMultiplierData;
            // The ad was watched activeSeconds - 2 s ago: its window ends in 3 s.
            Game.userData.AddVideoAdRecord(new VideoAdRecord(VideoAdType.GrowDurationMultiplierVideoAd.ToString(), DateTime.Now.AddSeconds(3 - adData.activeSeconds)));
            PlantsScreen screen = ScreenManager.Instance.plantsScreen;
            // UpdateScreen is what creates the bonus timer for the running ad.
            screen.UpdateScreen();
            var timer = (Timer)Field(screen, "_bonusTimer");
            Assert.NotNull(timer);
            Assert.InRange(timer.remainingTime.TotalSeconds, 0.01, 3);
            Assert.Equal(2.5f, pc.growDuration);               // 5 s × 0.5
            Assert.Equal(5f, pc.growDurationWithoutVideoAdSpeedUp);

            // Fires once at its end: the callback sees the ad over and cancels the trigger, which nulls the field.
            Assert.True(RunUntilReal(() => Field(screen, "_bonusTimer") == null, 8));
            // The timer object kept from before still reports zero remaining after it fired and
            // was cancelled.
            Assert.Equal(TimeSpan.Zero, timer.remainingTime);
            Assert.Equal(5f, pc.growDuration);
        }

        /// <summary>
        /// Checks TimeService triggers in real time: a repeating one fires each interval, a plain
        /// one fires once, AmendTrigger re-arms a fired trigger, and CancelTrigger stops one and
        /// clears the caller's reference.
        /// </summary>
        [Fact]
        public void TimeServiceRepeatsEveryIntervalAndAmendReArmsAFiredTrigger()
        {
            Boot();
            TimeService time = TimeService.instance;
            int repeats = 0, once = 0;
            DateTime start = time.now;
            // The repeat interval is end − start, 200 ms here.
            Timer repeating = time.CreateTrigger(start, start.AddMilliseconds(200), () => repeats++, true);
            Timer single = time.CreateTrigger(start, start.AddMilliseconds(100), () => once++);
            // Three repeats take at least 600 ms, long after the 100 ms single trigger was due.
            Assert.True(RunUntilReal(() => repeats >= 3, 10));
            Assert.Equal(1, once);                             // a plain trigger fires once
            Assert.True(repeating.scheduledTime > start.AddMilliseconds(600));   // moved on by end - start each time
            Assert.Equal(TimeSpan.Zero, single.remainingTime);

            // The same Timer that already fired is given a new 100 ms window and callback.
            time.AmendTrigger(single, time.now, time.now.AddMilliseconds(100), () => once++, false);
            Assert.True(RunUntilReal(() => once == 2, 10));

            Timer cancelled = repeating;
            // CancelTrigger takes the variable by ref and nulls it, so a copy is kept to inspect
            // the timer afterwards.
            time.CancelTrigger(ref repeating);
            Assert.Null(repeating);
            int count = repeats;
            // Waits about half a second with a predicate that never holds, to show no repeat fires
            // after cancelling.
            RunUntilReal(() => false, 0.5);
            Assert.Equal(count, repeats);
            Assert.Equal(TimeSpan.Zero, cancelled.remainingTime);
        }

        /// <summary>
        /// An auto-collecting plant earns the harvests due while the game was closed; after
        /// relaunch they are paid and the welcome back screen shows their total.
        /// </summary>
        [Fact]
        public void AutoCollectingPlantPaysItsOfflineHarvestsAndTheWelcomeBackScreenShowsThem()
        {
            Boot();
            FinishTutorial();   // the tutorial holds the auto-save back
            SetLevel(DeckSlot.Slot1, 1);
            Plant(DeckSlot.Slot1).plantData.hasAutoCollect = true;
            CdIdleCollectionManager.Instance.EndTick();        // away from here on
            Elapse(Plant(DeckSlot.Slot1), 10 * 5);             // ten 5 s harvests; the eleventh is 5 s of real time away
            // The start after shifting is the harvest time the relaunched game should report as
            // the last session's latest.
            DateTime lastHarvest = Plant(DeckSlot.Slot1).plantData.startTime;
            WaitForLocalSave();
            float cash = Cash;

            Relaunch();
            Assert.Equal(lastHarvest, Game.lastSessionLatestPlantHarvest);
            Engine.RunSeconds(1);
            // Ten harvests × 20 = 200, the same figure the welcome text shows.
            Assert.Equal(cash + 10 * 20f, Cash);
            var loader = UnityEngine.Object.FindObjectOfType<GameLoader>();
            Assert.True(((GameObject)Field(loader, "_welcomeScreen")).activeSelf);
            Assert.Equal("200", ((TMPro.TextMeshProUGUI)Field(loader, "_currencyEarnedText")).text);
        }
    }
}
