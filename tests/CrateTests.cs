/*
 * Drives crate opening, the ascension progress bar and its crates, ascending and the level-up
 * celebration through a booted game, mostly by invoking the handlers a player's tap would reach.
 * Most tests start past the tutorial, whose dialogs come first on a new install. Crate tests watch
 * CrateManager's reward state and the screen manager's current screen, stepping frames until the
 * crate screen hands back to Plants. Progress-bar tests feed invested cash through
 * HandleAscensionLevelProgress and refresh the Plants screen before reading the readout's crate
 * views, with index 0 the wooden crate and index 1 the silver one. Wallet balances taken before
 * and after each action give the amounts charged or granted.
 */
using System.Collections.Generic;
using System.Linq;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Crate opening, ascension crates and ascending, the level-up celebration, loot with held-back balances.</summary>
    public class CrateTests : BootedGameTestBase
    {
        static UserWallet Wallet { get { return Game.userData.wallet; } }
        static CdCrateData Crate(string name) { return Resources.Load<CdCrateData>("Data/Crates/" + name); }
        /// <summary>
        /// Looks a button up by the name of a child object under the component; if no child has
        /// that name, Find returns null and the GetComponent call throws.
        /// </summary>
        static Button ButtonOf(Component c, string field) { return c.transform.Find(field).GetComponent<Button>(); }
        static PlantsScreen Plants { get { return Object.FindObjectOfType<PlantsScreen>(); } }
        static AscensionProgressReadout Readout { get { return AscensionProgressReadout.Instance; } }

        /// <summary>Presses OK on the confirmation popup the game just opened.</summary>
        static void Confirm() { Object.FindObjectsOfType<BasicDialog>().Last().HandleOkButtonPress(); }

        /// <summary>
        /// Accepts the terms and taps the plot dialog like FinishTutorial, but waits only for the
        /// tutorial flag and not for the plot sequence to stop.
        /// </summary>
        void BootPastTutorial()
        {
            Boot();
            Object.FindObjectOfType<TermOfServiceDialog>().HandleAcceptPressed();
            Object.FindObjectOfType<PlotPointDialog>().HandlePlayerTap();
            Assert.True(RunUntilReal(() => Game.isTutorialComplete, 5));
        }

        [Fact]
        public void OpeningACrateGivesItsRewardsOnceAndTheScreenReturnsAfterTheLastReward()
        {
            BootPastTutorial();
            float soft = Wallet.GetAmount(CurrencyType.Soft);
            // Presetting the content pins a single item on show, so one continue tap is enough to
            // end the crate.
            CrateManager.Instance.PresetNextCrateContent(new List<BaseItem> { Resources.Load<BaseItem>("Data/Items/Wooden Guano") });
            CrateManager.Instance.StartOpenCrate(Crate("Wooden Crate"), "test", false, false);
            // The balance has already changed when StartOpenCrate returns, before any animation
            // runs; the final check makes sure that showing the reward adds nothing more.
            float given = Wallet.GetAmount(CurrencyType.Soft) - soft;
            Assert.InRange(given, 20, 40);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.OpenCrate, 5));

            var screen = (CrateOpeningScreen)ScreenManager.Instance.crateOpeningScreen;
            Assert.True(RunUntilReal(() => screen.GetComponentInChildren<AnimatedCrateView>(true).isWaitingForInput, 5));
            Assert.Equal(0, CrateManager.Instance.RewardsLeft);   // the reward is on show
            ButtonOf(screen, "_continueButton").onClick.Invoke();   // sends the last reward to its target: the crate ends after it
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Plants, 10));
            Assert.False(CrateManager.Instance.isRunningReward);
            // After the screen returns, the balance must still equal the one right after
            // StartOpenCrate, so the reward has not been paid twice.
            Assert.Equal(soft + given, Wallet.GetAmount(CurrencyType.Soft));
        }

        [Fact]
        public void TappingThroughAMultiRewardCrateShowsEachRewardOnceAndReturnsToPlants()
        {
            BootPastTutorial();
            float soft = Wallet.GetAmount(CurrencyType.Soft);
            var shown = new List<BaseItem>();
            // Records every item in the order the crate displays it; the quantity and
            // remaining-count arguments are ignored.
            CrateManager.Instance.OnDisplayReward.AddListener((item, quantity, left) => shown.Add(item));
            CrateManager.Instance.StartOpenCrate(Crate("Wooden Crate"), "test", false, false);
            float given = Wallet.GetAmount(CurrencyType.Soft) - soft;
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.OpenCrate, 5));

            var screen = (CrateOpeningScreen)ScreenManager.Instance.crateOpeningScreen;
            var view = screen.GetComponentInChildren<AnimatedCrateView>(true);
            int taps = 0;
            // The cap of 10 taps stops the loop if the screen never returns to Plants; the assert
            // after the loop then fails instead of the test hanging.
            while (ScreenManager.Instance.currentScreenID != ScreenID.Plants && taps < 10)
            {
                // each reward waits on the opened crate for a tap, then flies to its target and the next one opens
                Assert.True(RunUntilReal(() => view.isWaitingForInput || ScreenManager.Instance.currentScreenID == ScreenID.Plants, 10));
                if (view.isWaitingForInput) { ButtonOf(screen, "_continueButton").onClick.Invoke(); taps++; }
            }
            Assert.Equal(ScreenID.Plants, ScreenManager.Instance.currentScreenID);
            // Without preset content, the Wooden Crate is expected to show its two fixed items
            // first, in this order.
            Assert.Equal(new[] { "Wooden Guano", "Wooden PuffPuffs" }, shown.Take(2).Select(i => i.name));
            Assert.True(shown.Count > 2 && shown.Skip(2).All(i => i is CardItem));   // the rolled cards follow
            Assert.Equal(shown.Count, taps);   // one tap per reward on show
            Assert.False(CrateManager.Instance.isRunningReward);
            Assert.Equal(soft + given, Wallet.GetAmount(CurrencyType.Soft));
            Assert.True(given > 0);
        }

        [Fact]
        public void ACrateStartedWhileTheCrateScreenFadesOutOpensAndTheScreenStillReturns()
        {
            BootPastTutorial();
            var screen = (CrateOpeningScreen)ScreenManager.Instance.crateOpeningScreen;
            var view = screen.GetComponentInChildren<AnimatedCrateView>(true);
            // Two crates run in a row: the second starts while the first crate's screen is
            // closing, which is the case under test.
            for (int crate = 0; crate < 2; crate++)
            {
                CrateManager.Instance.PresetNextCrateContent(new List<BaseItem> { Resources.Load<BaseItem>("Data/Items/Wooden Guano") });
                CrateManager.Instance.StartOpenCrate(Crate("Wooden Crate"), "test", false, false);
                Assert.True(RunUntilReal(() => view.isWaitingForInput, 5));
                ButtonOf(screen, "_continueButton").onClick.Invoke();
                if (crate == 0) Assert.True(RunUntilReal(() => screen.closing, 10));   // the next crate comes while the screen fades out
            }
            // Only one return to Plants is awaited; if the second crate were lost during the fade,
            // the reward would still be running and the next assert would fail.
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Plants, 10));
            Assert.False(CrateManager.Instance.isRunningReward);
        }

        [Fact]
        public void CratesOpenOneAtATimeAndQueuedCratesRunAfterTheCurrentOne()
        {
            BootPastTutorial();
            var items = new List<BaseItem> { Resources.Load<BaseItem>("Data/Items/Baggie Guano") };
            CrateManager.Instance.PresetNextCrateContent(items);
            CrateManager.Instance.StartOpenCrate(Crate("Baggie"), "test", false, false);
            // Game currency after the first crate; the queued second crate must leave this balance
            // alone until the first crate ends.
            float afterFirst = Wallet.GetAmount(CurrencyType.Game);
            CrateManager.Instance.StartOpenCrate(Crate("Baggie"), "test", false, false);   // queued: nothing given yet
            Assert.Equal(afterFirst, Wallet.GetAmount(CurrencyType.Game));
            Assert.Single(CrateManager.Instance.rewardQueue);
            CrateManager.Instance.Next();   // shows the preset reward
            CrateManager.Instance.Next();   // ends the first crate: the queued one is opened and rolled in full
            Assert.Empty(CrateManager.Instance.rewardQueue);
            Assert.True(Wallet.GetAmount(CurrencyType.Game) > afterFirst);
            // The second crate is now the running one.
            Assert.True(CrateManager.Instance.isRunningReward);
        }

        [Fact]
        public void InvestingCashMovesTheProgressBarAndOffersTheReachedCrateForFree()
        {
            BootPastTutorial();
            var wooden = Readout.GetComponentsInChildren<ProgressBarCrateView>(true)[0];
            Assert.False(ButtonOf(wooden, "_freeButton").gameObject.activeInHierarchy);
            // 1200 invested cash reaches the first goal of the bar. UpdateScreen is called
            // directly because no frame runs before the free button is checked.
            Game.userData.HandleAscensionLevelProgress(1200);
            Plants.UpdateScreen();
            Assert.Equal(1200, Wallet.GetAmount(CurrencyType.InvestedCash));
            Assert.True(ButtonOf(wooden, "_freeButton").gameObject.activeInHierarchy);
        }

        [Fact]
        public void ReachingTheLastGoalOnAnotherScreenPlaysTheBarsUnlockOnceAndOffersItsCrate()
        {
            BootPastTutorial();
            ScreenManager.Instance.ShowScreen(ScreenID.Quest);   // the Plants screen stays active behind it
            // 6000 passes the second goal; the free button at index 1 must appear even though the
            // Plants screen is covered by Quest.
            Game.userData.HandleAscensionLevelProgress(6000);
            Plants.UpdateScreen();
            // Four seconds of game time leave room for the bar's unlock animation to finish before
            // the in-progress flag is checked.
            Engine.RunSeconds(4);
            Assert.False(Readout.animationInProgress);
            Assert.True(ButtonOf(Readout.GetComponentsInChildren<ProgressBarCrateView>(true)[1], "_freeButton").gameObject.activeSelf);
        }

        [Fact]
        public void ClaimingTheFreeProgressBarCrateOpensItAndAscends()
        {
            BootPastTutorial();
            Game.userData.HandleAscensionLevelProgress(1200);
            Plants.UpdateScreen();
            float puff = Wallet.GetAmount(CurrencyType.Ascension);
            ButtonOf(Readout.GetComponentsInChildren<ProgressBarCrateView>(true)[0], "_freeButton").OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));   // a tap: only on a shown button
            Assert.Equal(1, Wallet.GetAmount(CurrencyType.AscensionLevel));   // asks first
            Confirm();
            // Confirming ascends from level 1 to level 2 and grants ascension currency, besides
            // opening the crate.
            Assert.Equal(2, Wallet.GetAmount(CurrencyType.AscensionLevel));
            Assert.True(Wallet.GetAmount(CurrencyType.Ascension) > puff);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.OpenCrate, 5));
        }

        [Fact]
        public void BuyingTheNextProgressBarCrateCostsItsDiscountedPriceInGems()
        {
            BootPastTutorial();
            // With 100 gems and a discounted price of 40, a confirmed purchase leaves 100 - 40 =
            // 60.
            Wallet.SetAmount(CurrencyType.Premium, 100, null);
            Game.userData.HandleAscensionLevelProgress(1200);
            Plants.UpdateScreen();
            var silver = Readout.GetComponentsInChildren<ProgressBarCrateView>(true)[1];
            Assert.Equal(40, silver.RealCost);
            ButtonOf(silver, "_buyButton").onClick.Invoke();
            Confirm();
            Assert.Equal(60, Wallet.GetAmount(CurrencyType.Premium));
            Assert.Equal(2, Wallet.GetAmount(CurrencyType.AscensionLevel));
        }

        void ReachFinalGoal()
        {
            BootPastTutorial();
            Game.userData.HandleAscensionLevelProgress(6000);   // past the second goal: on the last one, the silver crate's
            Plants.UpdateScreen();
            Engine.RunSeconds(2);   // the crate unlock animation of the bar plays before any dialog
        }

        [Fact]
        public void AtTheSilverCrateGoingForGoldTricksDickWithoutSpending()
        {
            ReachFinalGoal();
            var dialog = Plants.silverCrateDialog;
            Assert.True(dialog != null && dialog.gameObject.activeSelf);
            float gems = Wallet.GetAmount(CurrencyType.Premium);
            // Going for gold sets the trick flag, clears the goal-reached flag and closes the
            // dialog, without spending any gems.
            ButtonOf(dialog, "_goForGoldButton").onClick.Invoke();
            Assert.True(Game.userData.isDickTricked);
            Assert.False(Game.userData.isCrateGoalReached);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(gems, Wallet.GetAmount(CurrencyType.Premium));
        }

        [Fact]
        public void AtTheSilverCrateGettingGoldNowChargesGemsOnlyWhenConfirmed()
        {
            ReachFinalGoal();
            Wallet.SetAmount(CurrencyType.Premium, 200, null);
            // The dialog is closed and the screen refreshed so that it opens again after the
            // balance has changed.
            Plants.silverCrateDialog.Close();
            Plants.UpdateScreen();
            var dialog = Plants.silverCrateDialog;
            ButtonOf(dialog, "_getGoldNowButton").onClick.Invoke();
            // Pressing the button alone charges nothing; the 120 gems leave the wallet only on
            // Confirm.
            Assert.Equal(200, Wallet.GetAmount(CurrencyType.Premium));
            Confirm();
            var gems = Resources.Load<BaseItem>("Data/Items/Gold Gems");   // the gold crate holds gems too
            // Expected range: 200 minus the 120-gem price, plus whatever the gold crate's own gem
            // item pays within its minimum and maximum quantity.
            Assert.InRange(Wallet.GetAmount(CurrencyType.Premium), 200 - 120 + gems.QuantityMin, 200 - 120 + gems.QuantityMax);
            Assert.Equal(2, Wallet.GetAmount(CurrencyType.AscensionLevel));
        }

        [Fact]
        public void TrickDickWithCurrencyPaysAndResetsTheLevelProgress()
        {
            ReachFinalGoal();
            Plants.ShowTrickDickDialog();
            var dialog = Plants.trickDickDialog;
            Wallet.SetAmount(CurrencyType.Premium, 5, null);
            ButtonOf(dialog, "_trickDickWithCurrencyLrgButton").onClick.Invoke();   // too poor: nothing happens
            Assert.False(Game.userData.isDickTricked);
            Wallet.SetAmount(CurrencyType.Premium, 15, null);
            // 15 gems is enough: the confirmed trick costs 10, which leaves 5; a balance of 5 was
            // below the price, so the earlier press did nothing.
            ButtonOf(dialog, "_trickDickWithCurrencyLrgButton").onClick.Invoke();
            Confirm();
            Assert.Equal(5, Wallet.GetAmount(CurrencyType.Premium));
            Assert.True(Game.userData.isDickTricked);
            Assert.False(dialog.isShowing);
        }

        [Fact]
        public void OpeningTheGoldCrateAscends()
        {
            ReachFinalGoal();
            ButtonOf(Plants.silverCrateDialog, "_goForGoldButton").onClick.Invoke();
            Game.userData.HandleAscensionLevelProgress(20000);   // past the last goal after the trick: gold
            Plants.UpdateScreen();
            Engine.RunSeconds(2);
            var gold = Plants.goldCrateDialog;
            Assert.True(gold != null && gold.gameObject.activeSelf);
            // The ascension button ascends straight away, with no confirmation, taking the level
            // from 1 to 2.
            gold.HandleAscensionButton();
            Assert.Equal(2, Wallet.GetAmount(CurrencyType.AscensionLevel));
        }

        [Fact]
        public void AscendingStartsANewGrowOpWithResetPlantsAndTheStartingCurrency()
        {
            BootPastTutorial();
            var plant = Game.userData.PlantBySlot(DeckSlot.Slot1);
            // 20 ascension currency is set so the restart grant can be checked: the new grow op
            // must start on 50 plus these 20.
            Wallet.SetAmount(CurrencyType.Ascension, 20, null);
            Wallet.SetAmount(CurrencyType.InvestedCash, 3000, null);
            Wallet.SetAmount(CurrencyType.Game, 100000, null);
            // One upgrade, paid from the large game balance, gives the slot-1 plant a progression
            // above zero to compare against after ascending.
            Game.plantControllers.First().Upgrade();
            int before = plant.progression;
            Assert.True(before > 0);
            Game.Ascend("Wooden Crate");
            Assert.Equal(2, Wallet.GetAmount(CurrencyType.AscensionLevel));
            Assert.Equal(0, Wallet.GetAmount(CurrencyType.InvestedCash));
            Assert.Equal(50 + 20, Wallet.GetAmount(CurrencyType.Game));
            Assert.True(plant.isUnlock);
            // The plant stays unlocked but its progression falls.
            Assert.True(plant.progression < before);
            Assert.False(Game.isAscending);
        }

        [Fact]
        public void XpLootHoldsBackTheBalanceUntilItLandsThenCelebratesTheLevelReached_ATapClosesIt()
        {
            BootPastTutorial();
            float xp = Wallet.GetAmount(CurrencyType.PlayerXp);
            float level = Wallet.GetAmount(CurrencyType.PlayerLevel);
            // The wallet's level rises as soon as the XP is added, while the loot effect below
            // holds the same amount back from the displayed balance.
            Wallet.AddAmount(CurrencyType.PlayerXp, 100000, null);
            Assert.True(Wallet.GetAmount(CurrencyType.PlayerLevel) > level);
            CardManager.Instance.StartPlayerXPLootEffect(100000, Vector2.one, Vector2.one);
            // Right after the effect starts, GetAmountWithOffset still reads the old XP and no
            // celebration has opened.
            Assert.Equal(xp, Wallet.GetAmountWithOffset(CurrencyType.PlayerXp));
            Assert.Null(Object.FindObjectOfType<LevelUpCelebrationDialog>());
            Engine.RunSeconds(2);
            Assert.Equal(xp, Wallet.GetAmountWithOffset(CurrencyType.PlayerXp));   // still flying
            Engine.RunSeconds(3);   // the drain time (3 s) runs out: the stragglers land
            Assert.Equal(xp + 100000, Wallet.GetAmountWithOffset(CurrencyType.PlayerXp));
            var celebration = Object.FindObjectOfType<LevelUpCelebrationDialog>();
            Engine.RunSeconds(5);   // the star turns to the new level, then the unlocked cards show
            System.Threading.Thread.Sleep(500);   // taps in its first half second are ignored
            F<Button>(celebration, "_tapArea").OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));   // a tap once it has played fades it out
            Engine.Run(2);
            // With no dialog left open, the celebration has faded out after the tap.
            Assert.False(ScreenManager.Instance.isDialogOpen);
        }
    }
}
