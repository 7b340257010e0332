using System;
using System.Linq;
using System.Reflection;
using ElriNix;
using QuestForBuds;
using SoltaVex.GenericStore;
using SoltaVex.PlotPoints.Actions.Overlay;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The start as the player sees it: loading tips, welcome back, music, screens, dialogs and the HUD.</summary>
    public class StartTests : BootedGameTestBase
    {


        static GameLoader Loader { get { return UnityEngine.Object.FindObjectOfType<GameLoader>(); } }
        static string Text(object target, string field) { return F<TextMeshProUGUI>(target, field).text; }
        static ScreenManager Screens { get { return ScreenManager.Instance; } }

        // Boots a player who has finished the tutorial, so no first-run dialog is open.
        void BootPastTheTutorial()
        {
            Boot();
            Game.userData.currentTutorial = Game.initialUserData.TutorialSequences.Length;
            GenericStore.instance.SaveSync();
            Relaunch();
            Assert.False(Screens.isDialogOpen);
        }

        // While the game loads a tip from the data set shows; once initialized the tips go.
        [Fact]
        public void LaunchShowsLoadingTipsUntilTheGameIsInitialized()
        {
            Boot(waitForInitialized: false);
            var tips = Resources.Load<TipsData>("Data/Tips").Tips;
            var tip = F<TMPro.TextMeshProUGUI>(Loader, "_tipsText").gameObject;
            Assert.True(Engine.RunUntil(() => Text(Loader, "_tipsText") != "", 100));
            Assert.Contains(Text(Loader, "_tipsText"), tips);
            Assert.True(tip.activeInHierarchy);

            Assert.True(RunUntilReal(() => Game.isInitialized));
            Engine.RunSeconds(0.6f); // half a second after initialization
            Assert.False(tip.activeInHierarchy);   // the tip sits in the tips container, which goes
            Assert.True(Loader.gameObject.activeSelf); // kept across the scene load
            Assert.Equal(30, Application.targetFrameRate);
        }

        // An empty tips list disables the tips (no pick from zero tips).
        [Fact]
        public void LaunchWithAnEmptyTipsListShowsNoTips()
        {
            Boot(waitForInitialized: false);
            var empty = ScriptableObject.CreateInstance<TipsData>();
            Set(empty, "_tipsText", new string[0]);
            Set(Loader, "_tips", empty);
            Engine.Run(3);
            Assert.False(F<GameObject>(Loader, "_tipsContainer").activeSelf);
            Assert.Equal("", Text(Loader, "_tipsText"));
        }

        // TipsData: "" for no tips, the only tip for one, never the same tip twice in a row, a null list throws.
        [Fact]
        public void TipsNeverRepeatThePreviousTip()
        {
            var tips = ScriptableObject.CreateInstance<TipsData>();
            Set(tips, "_tipsText", new[] { "a", "b" });
            var picks = Enumerable.Range(0, 20).Select(i => tips.GetRandomTip()).ToList();
            Assert.All(picks.Zip(picks.Skip(1), (x, y) => x != y), Assert.True);
            Set(tips, "_tipsText", new[] { "only" });
            Assert.Equal("only", tips.GetRandomTip());
            Set(tips, "_tipsText", new string[0]);
            Assert.Equal("", tips.GetRandomTip());
            Set(tips, "_tipsText", null);
            Assert.Throws<NullReferenceException>(() => tips.GetRandomTip());
        }

        // A relaunch after two hours away, with a trimmer harvesting, shows the time away and the cash it earned.
        [Fact]
        public void RelaunchWelcomesBackWithTheCashEarnedWhileAway()
        {
            Boot();
            Game.plantControllers.First().Upgrade(); // the first plant seeded
            var plant = Game.userData.PlantBySlot(DeckSlot.Slot1);
            Assert.True(plant.progression > 0);
            plant.hasAutoCollect = true;
            plant.startTime = DateTime.Now.AddHours(-2);
            GenericStore.instance.SaveSync();
            Relaunch();
            float before = Game.lastSessionGameCurrencyValue;
            Engine.RunSeconds(0.6f);

            Assert.True(F<GameObject>(Loader, "_welcomeScreen").activeInHierarchy);
            float gained = Game.userData.wallet.GetAmount(CurrencyType.Game) - before;
            Assert.True(gained > 0);
            Assert.Equal(FormattingUtilities.GetFormattedNumber(gained, true, false), Text(Loader, "_currencyEarnedText"));
            Assert.StartsWith("2", Text(Loader, "_timeAwayText"));

            // Close fades the loading screen out and hides it; a second tap does nothing more.
            var close = F<Button>(Loader, "_closeButton");
            close.onClick.Invoke();
            close.onClick.Invoke();
            Engine.RunSeconds(0.6f);
            Assert.False(F<GameObject>(Loader, "_welcomeScreen").activeInHierarchy);
        }

        // Without a running harvest there is nothing to welcome back; the loading screen just goes.
        [Fact]
        public void LaunchWithoutEarningsSkipsTheWelcomeScreen()
        {
            Boot();
            Engine.RunSeconds(1.2f);
            Assert.False(F<GameObject>(Loader, "_welcomeScreen").activeInHierarchy);
            Assert.Equal("", Text(Loader, "_currencyEarnedText"));
        }

        // Back from the background: under the minimum away time nothing shows; past it the gain shows.
        [Fact]
        public void ResumeWelcomesBackOnlyAfterTheMinimumTimeAway()
        {
            Boot();
            Engine.RunSeconds(1.2f);
            var welcome = F<GameObject>(Loader, "_welcomeScreen");
            Engine.Pause(true);
            Game.userData.wallet.AddAmount(CurrencyType.Game, 500);
            Engine.Pause(false); // back at once: less than 60 s
            Engine.Run(2);
            Assert.False(welcome.activeInHierarchy);

            Set(Loader, "_minimumWelcomeBackSeconds", 0f);
            Engine.Pause(true);
            Game.userData.wallet.AddAmount(CurrencyType.Game, 500);
            Engine.Pause(false);
            Engine.Run(2);
            Assert.True(welcome.activeInHierarchy);
            Assert.Equal(FormattingUtilities.GetFormattedNumber(500f, true, false), Text(Loader, "_currencyEarnedText"));
        }

        // Boot starts the main music; a new save has music muted and sound on; a relaunch applies the saved flags.
        [Fact]
        public void BootPlaysMusicAndAppliesTheSavedMuteFlags()
        {
            Boot();
            var mixer = Resources.Load<AudioMixer>("Audio/Master");
            Assert.True(AudioManager.instance.isPlaying("MainBGMusic"));
            Assert.True(mixer.GetFloat("musicVolume", out var music) && music == -80f);
            Assert.False(mixer.GetFloat("sfxVolume", out _));

            Game.userData.musicMuted = false;
            Game.userData.sfxMuted = true;
            GenericStore.instance.SaveSync();
            Relaunch();
            mixer = Resources.Load<AudioMixer>("Audio/Master");
            Assert.True(AudioManager.instance.isPlaying("MainBGMusic"));
            Assert.False(mixer.GetFloat("musicVolume", out _));
            Assert.True(mixer.GetFloat("sfxVolume", out var sfx) && sfx == -80f);
        }

        // A toolbar tap shows its screen alone with the full HUD; tapping it again goes back to the Plants screen.
        [Fact]
        public void ToolbarTapShowsItsScreenAndASecondTapReturnsToPlants()
        {
            Boot();
            var store = ToolbarView.instance.GetButton(ScreenID.Store);
            store.Button.onClick.Invoke();
            Assert.Equal(ScreenID.Store, Screens.currentScreenID);
            Assert.Equal(ScreenID.Plants, Screens.previousScreenID);
            Assert.True(Screens.storeScreen.gameObject.activeSelf);
            Assert.True(TopHudView.instance.extended.activeSelf);
            // The Plants screen stays alive behind, its input blocked.
            Assert.True(Screens.plantsScreen.gameObject.activeSelf);

            ToolbarView.instance.GetButton(ScreenID.Quest).Button.onClick.Invoke();
            Assert.Equal(ScreenID.Quest, Screens.currentScreenID);
            Assert.False(Screens.storeScreen.gameObject.activeSelf);
            Assert.True(Screens.questScreen.gameObject.activeSelf);

            ToolbarView.instance.GetButton(ScreenID.Quest).Button.onClick.Invoke();
            Assert.Equal(ScreenID.Plants, Screens.currentScreenID);
            Assert.False(Screens.questScreen.gameObject.activeSelf);
            Assert.True(TopHudView.instance.mini.activeSelf);
            Assert.False(TopHudView.instance.extended.activeSelf);
        }

        // The toolbar has a button for each screen; a tap on it shows that screen.
        [Fact]
        public void ToolbarTapsReachEveryScreen()
        {
            Boot();
            foreach (var id in new[] { ScreenID.Store, ScreenID.Cars, ScreenID.Strains, ScreenID.Hydros, ScreenID.Settings, ScreenID.Trimmers, ScreenID.Quest })
            {
                ToolbarView.instance.GetButton(id).Button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
                Assert.Equal(id, Screens.currentScreenID);
                Assert.True(Screens.GetScreenFromScreenID(id).gameObject.activeSelf);
            }
        }

        // A screen's close button goes back to Plants; the HUD's "more gems" opens the store.
        [Fact]
        public void CloseButtonAndMoreGemsNavigate()
        {
            Boot();
            ToolbarView.instance.GetButton(ScreenID.Quest).Button.onClick.Invoke();
            F<Button>(Screens.questScreen, "_closeButton").onClick.Invoke();
            Assert.Equal(ScreenID.Plants, Screens.currentScreenID);

            F<Button>(TopHudView.instance, "_moreGemsButton").onClick.Invoke();
            Assert.Equal(ScreenID.Store, Screens.currentScreenID);
        }

        // A smoke or drop-to-earth transition swaps the screen when its overlay's "Transition In" ends, then ends itself.
        [Fact]
        public void AnimatedTransitionsSwapTheScreenWhenTheOverlayCoversItAndThenEnd()
        {
            Boot();
            Screens.ShowScreen(ScreenID.Settings, ScreenManager.ScreenTransitionType.Smoke);
            Assert.True(Screens.inTransition);
            Assert.Equal(ScreenID.Plants, Screens.currentScreenID);
            Assert.True(Engine.RunUntil(() => !Screens.inTransition, 10));
            Assert.Equal(ScreenID.Settings, Screens.currentScreenID);

            TopHudView.instance.SetHudStyle(HudStyle.NONE);
            Screens.ShowScreen(ScreenID.Plants, ScreenManager.ScreenTransitionType.DropToEarth);
            Assert.True(Engine.RunUntil(() => !Screens.inTransition, 10));
            Assert.Equal(ScreenID.Plants, Screens.currentScreenID);
            Assert.True(TopHudView.instance.mini.activeSelf);
        }

        // A confirmation opens over the screen; OK runs its callback and closes it, and the overlay goes.
        [Fact]
        public void ConfirmationOkRunsItsCallbackAndClosesTheDialog()
        {
            BootPastTheTutorial();
            int ok = 0, cancel = 0;
            var dialog = Screens.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true);
            dialog.Initialize("Sure?", "Really?", () => cancel++, () => ok++, false, false, "Yes");
            Assert.True(Screens.isDialogOpen);
            Assert.True(F<GameObject>(Screens, "_overlay").activeSelf);
            Assert.Equal("Really?", Text(dialog, "_content"));
            Assert.Equal("Yes", Text(dialog, "_okText"));

            F<Button>(dialog, "_okButton").onClick.Invoke();
            Engine.Run(1);
            Assert.Equal((1, 0), (ok, cancel));
            Assert.False(Screens.isDialogOpen);
            Assert.True(dialog == null);
            Assert.False(F<GameObject>(Screens, "_overlay").activeSelf);
        }

        // The close button of an image or prefab dialog takes the cancel path; a full-screen dialog hides the screen until it closes.
        [Fact]
        public void DialogCloseButtonCancelsAndAFullScreenDialogHidesTheScreenUntilClosed()
        {
            BootPastTheTutorial();
            int cancel = 0;
            var image = Screens.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true, true);
            image.Initialize("t", "c", null, () => cancel++, null, hideCancel: true);
            Assert.False(F<Button>(image, "_cancelButton").gameObject.activeSelf);
            Assert.False(Screens.plantsScreen.gameObject.activeSelf);
            F<Button>(image, "_closeButton").onClick.Invoke();
            Assert.Equal(1, cancel);
            Assert.True(Screens.plantsScreen.gameObject.activeSelf);

            var shown = new GameObject("reward");
            var prefab = Screens.ShowDialogSync<PrefabDialog>("Prefabs/PopUps/Confirmation Popup with Prefab");
            prefab.Initialize("t", "c", shown, () => cancel++, null, hideClose: true);
            Assert.Same(F<Transform>(prefab, "_container"), shown.transform.parent);
            Assert.False(F<Button>(prefab, "_closeButton").gameObject.activeSelf);
            F<Button>(prefab, "_cancelButton").onClick.Invoke();
            Assert.Equal(2, cancel);
            Assert.False(Screens.isDialogOpen);
        }

        // The HUD shows the wallet (cash with its symbol, gems) and the XP bar, and follows their changes.
        [Fact]
        public void HudShowsWalletAmountsAndLevelProgress()
        {
            Boot();
            var readouts = F<CurrencyReadout[]>(TopHudView.instance, "_currencyReadouts");
            var cash = readouts.First(r => F<CurrencyType>(r, "_currencyType") == CurrencyType.Game);
            var gems = readouts.First(r => F<CurrencyType>(r, "_currencyType") == CurrencyType.Premium);
            Assert.Equal("50", Text(cash, "_currencyLabel"));

            Game.userData.wallet.AddAmount(CurrencyType.Game, 2500000 - 50);
            Assert.Equal("2.50", Text(cash, "_currencyLabel"));
            Assert.Equal(FormattingUtilities.GetSymbol(2500000.0, false, true), Text(cash, "_separateUnitsLabel"));
            Assert.NotEqual("", Text(cash, "_separateUnitsLabel"));

            Game.userData.wallet.AddAmount(CurrencyType.Premium, 12.9f - Game.userData.wallet.GetAmount(CurrencyType.Premium));
            Assert.Equal("12", Text(gems, "_currencyLabel"));

            // Guano is shown too, and a plot point's HUD modifier hides and shows its container.
            var guano = readouts.Single(r => F<CurrencyType>(r, "_currencyType") == CurrencyType.Soft);
            Game.userData.wallet.SetAmount(CurrencyType.Soft, 340);
            Assert.Equal("340", Text(guano, "_currencyLabel"));
            var modifier = ScriptableObject.CreateInstance<HudDisplayModifier>();
            modifier._hudItem = HudItem.GUANO;
            modifier.Perform(null).MoveNext();
            Assert.False(guano.gameObject.activeInHierarchy);
            modifier._visibility = true;
            modifier.Perform(null).MoveNext();
            Assert.True(guano.gameObject.activeInHierarchy);

            var progress = F<PlayerProgressReadout>(TopHudView.instance, "_playerLevelProgressBar");
            float required = CdDatabaseDataProvider.Instance.PlayerProgression.GetExperienceRequired(2);
            Game.userData.wallet.AddAmount(CurrencyType.PlayerXp, required / 2);
            Assert.Equal((required / 2) + " / " + required, F<Text>(progress, "_progressText").text);
            Assert.Equal(0.5f, F<Image>(progress, "_progressBar").fillAmount, 3);
        }
    }
}
