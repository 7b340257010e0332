/*
 * Drives the first-run and story flow through the booted game. It covers the terms-of-service
 * dialog, the tutorial played by a PlotPointDialog, one-shot sequences on a screen's first visit,
 * and plot point actions. Tests locate live components with Find, advance time with Engine.Run or
 * RunUntilReal, and read the static PlotPointDialog.isPlotPointSequenceRunning to learn when a
 * sequence has ended. Relaunch then checks that completion and one-shot marks were saved.
 */
using System.Linq;
using QuestForBuds;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Terms of service at first run, tutorial sequences, one-shot story sequences, plot point actions.</summary>
    public class TutorialTests : BootedGameTestBase
    {
        /// <summary>
        /// FirstOrDefault gives null when no such component exists, which lets Assert.Null confirm
        /// that a dialog has gone.
        /// </summary>
        static T Find<T>() where T : Component { return Object.FindObjectsOfType<T>().FirstOrDefault(); }

        [Fact]
        public void FirstRunShowsTermsOfServiceAndPlaysTheTutorialUntilTappedThroughThenNeverAgain()
        {
            Boot();
            var tos = Find<TermOfServiceDialog>();
            Assert.NotNull(tos);
            Assert.Equal(0, Game.userData.currentTutorial);
            Assert.True(PlotPointDialog.isPlotPointSequenceRunning);
            Assert.False(Game.isTutorialComplete);
            // The analytics wait happens before accept is pressed, so the "tosAccepted" event is
            // expected while the dialog is still up; the wait has a limit of 10.
            Assert.True(RunUntilReal(() => Server.analytics.Events().Any(e => e.TryGetValue("action", out var a) && a == "tosAccepted"), 10));

            // Accept is called on the dialog directly, not through a button.
            tos.HandleAcceptPressed();
            Engine.Run(2);
            Assert.Null(Find<TermOfServiceDialog>());
            Assert.Equal(ScreenID.Plants, ScreenManager.Instance.currentScreenID);

            var dialog = Find<PlotPointDialog>();
            Assert.Equal("Tap to start growing", dialog.transform.Find("_taskText").GetComponent<TMPro.TextMeshProUGUI>().text);
            // Running five frames must not end the sequence on its own.
            Engine.Run(5);
            Assert.True(PlotPointDialog.isPlotPointSequenceRunning);  // waits for the tap
            dialog.HandlePlayerTap();
            Assert.True(RunUntilReal(() => !PlotPointDialog.isPlotPointSequenceRunning, 5));
            // After the single tap, currentTutorial goes from 0 to 1 and the tutorial counts as
            // complete, so this data has one tutorial sequence.
            Assert.Equal(1, Game.userData.currentTutorial);
            Assert.True(Game.isTutorialComplete);
            Assert.True(RunUntilReal(() => Server.analytics.Events().Any(e => e.TryGetValue("quest_name", out var q) && q == "Welcome"), 10));

            // After a relaunch, neither the terms dialog nor a tutorial sequence may start again.
            Relaunch();
            Assert.Null(Find<TermOfServiceDialog>());
            Assert.False(PlotPointDialog.isPlotPointSequenceRunning);
        }
    

        [Fact]
        public void AScreensFirstVisitSequenceWaitsForTheTutorialThenPlaysOnlyOnce()
        {
            Boot();
            // This first Store visit happens while the tutorial is still running.
            ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Store, 5));
            // Assert.Single fails if the Store's story dialog opened alongside the tutorial
            // dialog.
            Assert.Single(Object.FindObjectsOfType<PlotPointDialog>());   // only the tutorial: story waits for it
            Engine.Run(3);
            FinishTutorial();

            // Leaving and re-entering Store after the tutorial is finished is what starts the
            // deferred first-visit sequence.
            ScreenManager.Instance.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.None);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Plants, 5));
            ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Store, 5));
            Assert.True(PlotPointDialog.isPlotPointSequenceRunning);
            // The sequence is checked as already displayed while it still runs.
            Assert.True(Game.userData.isOneShotSequenceAlreadyDisplayed(PlotPointDialog.runningPlotPointSequence));   // marked before it plays
            Engine.Run(2);
            Find<PlotPointDialog>().HandlePlayerTap();
            Assert.True(RunUntilReal(() => !PlotPointDialog.isPlotPointSequenceRunning, 5));

            // A third visit to Store must not start the sequence again.
            ScreenManager.Instance.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.None);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Plants, 5));
            ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            Assert.True(RunUntilReal(() => ScreenManager.Instance.currentScreenID == ScreenID.Store, 5));
            Engine.Run(3);
            Assert.False(PlotPointDialog.isPlotPointSequenceRunning);
        }

        // A one-shot story left unset in the data plays nothing: the first strain details keep their overlay.
        [Fact]
        public void TheFirstStrainDetailsWithNoStorySetOpenOverTheirOverlay()
        {
            Boot();
            FinishTutorial();
            var plant = ScreenManager.Instance.plantsScreen.GetPlantView(DeckSlot.Slot1);
            // The first plant card is bought before its info button is used.
            F<UnityEngine.UI.Button>(plant, "_buyButton").onClick.Invoke();
            Engine.Run(2);   // the card stops floating
            F<UnityEngine.UI.Button>(plant, "_infoPopupButton").onClick.Invoke();
            Engine.Run(2);
            Assert.NotNull(Find<StrainDetailedView>());
            Assert.False(PlotPointDialog.isPlotPointSequenceRunning);
            // The overlay stays active because the details view is open and no story sequence
            // replaced it.
            Assert.True(F<GameObject>(ScreenManager.Instance, "_overlay").activeSelf);
        }

        [Fact]
        public void PlotPointActionsRunOneAfterAnotherHidingTheToolbarGivingCurrencyAndWaitingForATap()
        {
            Boot();
            FinishTutorial();
            // The gem count is taken before the Store visit so the sequence's gift can be
            // measured.
            float gems = Game.userData.wallet.GetAmount(CurrencyType.Premium);
            ScreenManager.Instance.ShowScreen(ScreenID.Store, ScreenManager.ScreenTransitionType.None);
            // Showing Store after the tutorial starts its plot point sequence.
            Assert.True(RunUntilReal(() => PlotPointDialog.isPlotPointSequenceRunning, 5));
            Engine.Run(5);
            var dialog = Find<PlotPointDialog>();
            Assert.False(ToolbarView.Instance.gameObject.activeSelf);
            Assert.Equal("Here are some gems to spend", dialog.transform.Find("_taskText").GetComponent<TMPro.TextMeshProUGUI>().text);
            // The 5 gems are already given before the awaited tap.
            Assert.Equal(gems + 5, Game.userData.wallet.GetAmount(CurrencyType.Premium));
            Assert.True(PlotPointDialog.isPlotPointSequenceRunning);   // the tap is awaited before the last action
            dialog.HandlePlayerTap();
            Assert.True(RunUntilReal(() => !PlotPointDialog.isPlotPointSequenceRunning, 5));
            Assert.True(ToolbarView.Instance.gameObject.activeSelf);
            // The gem amount is unchanged after the tap, so the currency action ran only once.
            Assert.Equal(gems + 5, Game.userData.wallet.GetAmount(CurrencyType.Premium));
        }
    }
}
