/*
 * Drives the booted game through its settings screen, debug cheats, asset bundle manager and A/B
 * test manager; a second class tests the in-game debug console and the promise helpers on a game
 * that is not booted. Most tests act, check the live state, then call Relaunch and check that the
 * state came back through the save, the asset cache or the kept A/B test files. Debug-only
 * features are reached by setting Engine.isDebugBuild just around Boot. Failures are provoked by
 * pointing Server.contentFolder at an empty folder or Network.serverRedirect at an address nothing
 * answers.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using ElriNix;
using QuestForBuds;
using SoltaVex.Core;
using SoltaVex.Services.ABTests;
using SoltaVex.ThirdParty.uPromise;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Settings, cheats, asset bundles (lazy references), A/B tests.</summary>
    public class SettingsContentTests : BootedGameTestBase
    {
        static ScreenBase Settings { get { return ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Settings); } }
        /// <summary>
        /// Finds the child by name and invokes its onClick directly, so the handler runs without
        /// pointer input.
        /// </summary>
        static void Click(string button) { Settings.transform.Find(button).GetComponent<Button>().onClick.Invoke(); }
        static string Label(string label) { return Settings.transform.Find(label).GetComponent<TextMeshProUGUI>().text; }

        /// <summary>
        /// A parameter counts as muted only when the mixer reports it and its value is -80 dB; a
        /// parameter the mixer doesn't report counts as not muted.
        /// </summary>
        static bool Muted(string parameter)
        {
            // The mixer is a private field of AudioManager, so reflection reads it from the live
            // instance.
            var mixer = (AudioMixer)typeof(AudioManager).GetField("_masterMixer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioManager.instance);
            return mixer.GetFloat(parameter, out float db) && db == -80;
        }

        [Fact]
        public void SettingsMuteMusicAndSound_IsSavedAndAppliedOnTheNextStart()
        {
            Boot();   // music starts muted, sound on
            Assert.True(Muted("musicVolume") && !Muted("sfxVolume"));
            // The labels follow the mute state: music reads "OFF" while muted, sound reads "ON"
            // while playing.
            Assert.Equal(new[] { "OFF", "ON" }, new[] { Label("_musicTextLabel"), Label("_sfxTextLabel") });
            Click("_musicButton");
            Click("_sfxButton");
            Assert.True(!Game.userData.musicMuted && Game.userData.sfxMuted);
            Assert.True(!Muted("musicVolume") && Muted("sfxVolume"));
            Assert.Equal(new[] { "ON", "OFF" }, new[] { Label("_musicTextLabel"), Label("_sfxTextLabel") });
            // The toggles must reach the local save before the relaunch, or the next start would
            // see the old flags.
            WaitForLocalSave();

            Relaunch();
            Assert.True(!Game.userData.musicMuted && Game.userData.sfxMuted);
            Assert.True(!Muted("musicVolume") && Muted("sfxVolume"));
            Assert.Equal(new[] { "ON", "OFF" }, new[] { Label("_musicTextLabel"), Label("_sfxTextLabel") });
        }

        [Fact]
        public void SettingsHelpLink_CarriesDeviceVersionAndPlayerId_AndRateRecordsTheVersion()
        {
            Boot();
            // The same player id must appear both on the settings label and in the help link.
            string id = SoltaVex.Core.PlayerID.GetPlayerID();
            Assert.Equal("User ID: " + id, Label("_userIdText"));
            Assert.Equal("Version: " + TrackedBundleVersion.Current.version, Label("_versionText"));

            // Cleared first, so Single below finds only the link the help button opened.
            Application.openedURLs.Clear();
            Click("_helpButton");
            // Keeps only the query string, the part after '?'.
            string query = Application.openedURLs.Single().Split('?')[1];
            // The first four parameters must come in this order. Device model, OS and version are
            // URL-escaped, and the player id is put in as is. Take(4) allows further parameters
            // after them.
            Assert.Equal(new[] { "deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel), "deviceOS=" + WWW.EscapeURL(SystemInfo.operatingSystem),
                "version=" + WWW.EscapeURL(Application.version), "platformId=" + id }, query.Split('&').Take(4));

            Click("_rateButton");
            // Rating records the running version under the PlayerPrefs key and opens a second URL,
            // which the count of 2 confirms.
            Assert.Equal(Application.version, PlayerPrefs.GetString("np-version-last-rated"));
            Assert.Equal(2, Application.openedURLs.Count);
        }

        [Fact]
        public void CheatAddCurrency_ChangesWhatThePanelShows()
        {
            Engine.isDebugBuild = true;
            // Debug mode is on only during Boot. The finally block turns it off again even if Boot
            // throws, so later tests don't start as debug builds.
            try { Boot(); } finally { Engine.isDebugBuild = false; }
            Assert.True(SRDebug.IsInitialized);
            var options = SROptions.Current;
            string changed = null;
            // Keeps the name of the last property reported, to check which property AddInGame
            // announces.
            options.PropertyChanged += (sender, name) => changed = name;

            int before = options.InGame;
            options.InGameToAdd = 250;
            options.AddInGame();
            // The panel's InGame figure and the wallet's Game currency must both rise by exactly
            // the 250 requested.
            Assert.Equal(before + 250, options.InGame);
            Assert.Equal(before + 250, Game.userData.wallet.GetAmount(CurrencyType.Game));
            Assert.Equal("InGameToAdd", changed);
        }

        [Fact]
        public void CheatFakeCrates_RollAtTheLevelThenRaiseItOnePerCrate()
        {
            Engine.isDebugBuild = true;
            try { Boot(); } finally { Engine.isDebugBuild = false; }
            var options = SROptions.Current;
            // Both amounts are read before the cheat, so the checks below compare against the
            // starting state.
            float level = Game.userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
            float ascension = Game.userData.GetCurrencyAmount(CurrencyType.Ascension);

            options.CrateCount = 3;
            options.AutoIncreaseAscensionLevel = true;
            options.FakeMultipleWoodenCrates();
            // With auto increase on, three fake wooden crates raise AscensionLevel by one each, so
            // a level of L becomes L + 3.
            Assert.Equal(level + 3, Game.userData.GetCurrencyAmount(CurrencyType.AscensionLevel));
            Assert.True(Game.userData.GetCurrencyAmount(CurrencyType.Ascension) > ascension);

            // A crate count of zero must leave Ascension where it is.
            options.CrateCount = 0;
            ascension = Game.userData.GetCurrencyAmount(CurrencyType.Ascension);
            options.FakeMultipleWoodenCrates();
            Assert.Equal(ascension, Game.userData.GetCurrencyAmount(CurrencyType.Ascension));

            options.CrateCount = 1;
            float soft = Game.userData.GetCurrencyAmount(CurrencyType.Soft);
            options.FakeMultipleFreeCrates();
            options.FakeMultipleCardboardCrates();
            // One free crate plus one cardboard crate must add at least 40 Soft in total.
            Assert.True(Game.userData.GetCurrencyAmount(CurrencyType.Soft) >= soft + 40);   // guano from each
        }

        const string SettingsAsset = "currencyformatsettings.asset";

        [Fact]
        public void AssetBundles_AreDownloadedCachedAndLoadedAtBoot_AndComeFromTheCacheWhenTheServerLacksThem()
        {
            Boot();
            var assets = AssetManager.Instance;
            // Boot must have both downloaded and loaded the settings bundle.
            Assert.True(assets.IsBundleDownloaded("settings") && assets.IsBundleLoaded("settings"));
            // The error handler rethrows, so any failure to find the asset fails the test at once.
            var settings = (CurrencyFormatSettings)assets.GetAsset(SettingsAsset, e => throw e);
            Assert.Equal("MAX", settings.amountLimitedText);
            Assert.Equal(new[] { "", "K", "M" }, settings.currencyAmountShortNames);
            // A lazy reference deserialized from just its _path must resolve to the very instance
            // the manager returned.
            var lazy = JsonUtility.FromJson<AssetReference<CurrencyFormatSettings>>("{\"_path\": \"" + SettingsAsset + "\"}");
            Assert.Same(settings, lazy.asset);

            // Points the server at a folder that holds no content, so the relaunch can only find
            // the bundle in the device cache.
            Server.contentFolder = Path.Combine(DataPath, "no content");
            Relaunch();
            assets = AssetManager.Instance;
            Assert.True(assets.isReady && assets.IsBundleLoaded("settings"));
            Assert.Equal("MAX", assets.GetAsset<CurrencyFormatSettings>(SettingsAsset, e => throw e).amountLimitedText);
            Exception missing = null;
            // An unknown name returns null and passes a KeyNotFoundException to the handler
            // instead of throwing.
            Assert.Null(assets.GetAsset("no such asset", e => missing = e));
            Assert.IsType<System.Collections.Generic.KeyNotFoundException>(missing);
        }

        [Fact]
        public void AssetsOfANewerVersionTheServerLacks_AreAnErrorAndNotTheCachedManifest()
        {
            Boot();   // the manifest of the current version is on the device
            Exception error = null;
            bool ready = false;
            // Initialize is a coroutine, so it runs as a task. It asks for version 9.0.0, which
            // the server doesn't have; the manifest on the device is for the current version only,
            // so the test expects an AssetSourceException instead of falling back to that
            // manifest.
            SoltaVex.ThirdParty.TaskManager.TaskManager.CreateTask(AssetManager.Instance.Initialize(() => ready = true, e => error = e, "9.0.0")).Start();
            Assert.True(RunUntilReal(() => ready || error != null));
            Assert.IsType<AssetSourceException>(error);
        }

        [Fact]
        public void ABTest_IsDownloadedAndItsDiffChangesTheAsset_AndIsKeptForTheNextStart()
        {
            Boot();
            var tests = ABTestManager.instance;
            // The test runs from its server URL until one hour (3600 s) from now.
            var args = new ABTestArgs(Network.serverRedirect + "/ABTests/limit_text", TimeUtils.GetUnixTimeStampInSeconds() + 3600);
            bool done = false;
            tests.InitializeRemote(new[] { args }, () => done = true, e => throw e);
            Assert.True(RunUntilReal(() => done));
            // Starts at -1 because zero is a valid answer; the wait ends on any reported size.
            long size = -1;
            tests.GetBytesToDownload(bytes => size = bytes, e => throw e);
            Assert.True(RunUntilReal(() => size >= 0));
            // The reported byte count must equal the size of the test file on the server.
            Assert.Equal(new FileInfo(Path.Combine(Server.contentFolder, "ABTests", "limit_text")).Length, size);

            // Before any download the asset has no A/B diff.
            Assert.Equal(ABTestManager.DiffType.INVALID, tests.GetABTestDiffType(SettingsAsset));
            tests.DoDownloads(e => throw e);
            // Waits until downloading has stopped and the asset carries a JSON diff; the diff
            // changes amountLimitedText from "MAX" to "LIMIT".
            Assert.True(RunUntilReal(() => !tests.isDownloading && tests.GetABTestDiffType(SettingsAsset) == ABTestManager.DiffType.JSON));
            Assert.Equal("LIMIT", AssetManager.Instance.GetAsset<CurrencyFormatSettings>(SettingsAsset, e => throw e).amountLimitedText);
            string saved = Path.Combine(ABTestManager.LOCAL_ABTEST_DIR, "limit_text");
            // The test file and its manifest are written to disk after the download, so the wait
            // polls for both.
            Assert.True(RunUntilReal(() => File.Exists(saved) && File.Exists(saved + ".manifest")));

            Relaunch();   // InitializeLocal at boot loads the kept test
            Assert.Equal(ABTestManager.DiffType.JSON, ABTestManager.instance.GetABTestDiffType(SettingsAsset));
            Assert.Equal("LIMIT", AssetManager.Instance.GetAsset<CurrencyFormatSettings>(SettingsAsset, e => throw e).amountLimitedText);
        }

        [Fact]
        public void ABTestsPastTheirEndTime_AreDeletedAtStart()
        {
            Boot();
            var tests = ABTestManager.instance;
            bool done = false;
            tests.InitializeRemote(new[] { new ABTestArgs(Network.serverRedirect + "/ABTests/limit_text", TimeUtils.GetUnixTimeStampInSeconds() + 3600) }, () => done = true, e => throw e);
            Assert.True(RunUntilReal(() => done));
            tests.DoDownloads(e => throw e);
            string saved = Path.Combine(ABTestManager.LOCAL_ABTEST_DIR, "limit_text");
            Assert.True(RunUntilReal(() => File.Exists(saved) && File.Exists(saved + ".manifest")));

            // Rewrites the meta file with the same test but an end time of 1 in Unix seconds, long
            // past. The relaunch must then delete the kept files, and the asset must read "MAX"
            // again.
            File.WriteAllText(ABTestManager.META_FILE, ABTestArgs.Serialized(new ABTestArgs(Network.serverRedirect + "/ABTests/limit_text", 1)) + Environment.NewLine);
            Relaunch();
            Assert.Equal(ABTestManager.DiffType.INVALID, ABTestManager.instance.GetABTestDiffType(SettingsAsset));
            Assert.False(File.Exists(saved) || File.Exists(saved + ".manifest"));
            Assert.Equal("MAX", AssetManager.Instance.GetAsset<CurrencyFormatSettings>(SettingsAsset, e => throw e).amountLimitedText);
        }

        [Fact]
        public void ABTestsStartedAgainAfterAFailure_ReportTheFailureAgain()
        {
            Boot();
            long end = TimeUtils.GetUnixTimeStampInSeconds() + 3600;
            // The first test is still to download; the second is on the device, and its manifest can't be fetched.
            var args = new[] { new ABTestArgs(Network.serverRedirect + "/ABTests/limit_text", end), new ABTestArgs(Network.serverRedirect + "/ABTests/kept", end) };
            // An empty manifest file for "kept" makes that test look as if it were already on the
            // device.
            Directory.CreateDirectory(ABTestManager.LOCAL_ABTEST_DIR);
            File.WriteAllText(Path.Combine(ABTestManager.LOCAL_ABTEST_DIR, "kept.manifest"), "");
            string server = Network.serverRedirect;
            // Nothing answers on port 1 of localhost, so every request in the loop fails.
            Network.serverRedirect = "http://localhost:1";
            int errors = 0;
            for (int attempt = 1; attempt <= 2; attempt++)
            {
                // errors is captured by reference, so each attempt must raise it to its own
                // number. The second InitializeRemote has to report a failure again rather than
                // keep quiet after the first.
                ABTestManager.instance.InitializeRemote(args, null, e => errors++);
                Assert.True(RunUntilReal(() => errors == attempt), "attempt " + attempt + " reported no failure");
            }
            Network.serverRedirect = server;
        }
    }

    /// <summary>The in-game debug console, promise extensions.</summary>
    public class DebugConsolePromiseTests : GameTestBase
    {
        [Fact]
        public void DebugConsole_KeepsItsLinesInOrder_AndShowsNoneWhenDisabled()
        {
            // The console component is added to a new object, and its lines are the children of
            // its "_console" child.
            var lines = new GameObject("console").AddComponent<EtInGameDebugConsole>().transform.Find("_console");
            EtInGameDebugConsole.Log("first", Color.white);
            Engine.RunSeconds(0.5f);
            EtInGameDebugConsole.Log("second", Color.yellow);
            // Lines logged half a second apart must appear in the order they were logged.
            Assert.Equal(new[] { "first", "second" }, Enumerable.Range(0, lines.childCount).Select(i => lines.GetChild(i).GetComponent<Text>().text));

            EtInGameDebugConsole.Enable = false;
            // The finally block turns logging back on even if Log throws, so later tests still see
            // lines.
            try { EtInGameDebugConsole.Log("hidden", Color.red); } finally { EtInGameDebugConsole.Enable = true; }
            Assert.Equal(2, lines.childCount);
        }

        /// <summary>
        /// Each null yield lasts one frame, so Frames(n) ends after n frames.
        /// </summary>
        static IEnumerator Frames(int n) { for (int i = 0; i < n; i++) yield return null; }

        [Fact]
        public void PromiseWaitForCoroutine_ResolvesWhenItEnds_AndAnOwnersDestructionRejectsOrResolves()
        {
            // Two coroutines of two frames each take four frames in all, so after two frames the
            // chain is still pending.
            var chained = PromiseExtensions.WaitForCoroutine(Frames(2)).Then(Frames(2));
            Engine.Run(2);
            Assert.Equal(DeferredState.Pending, chained.State);
            Assert.True(Engine.RunUntil(() => chained.State == DeferredState.Resolved, 10));

            var owner = new GameObject("owner");
            // Without the last argument, destroying the owner rejects the promise; passing false
            // resolves it instead.
            var rejecting = PromiseExtensions.WaitForCoroutine(Frames(100), owner);
            var resolving = PromiseExtensions.WaitForCoroutine(Frames(100), owner, false);
            // One frame lets both coroutines start before the owner is destroyed, and two more
            // frames let the destruction reach the promises.
            Engine.Run(1);
            UnityEngine.Object.Destroy(owner);
            Engine.Run(2);
            Assert.Equal(DeferredState.Rejected, rejecting.State);
            Assert.Equal(DeferredState.Resolved, resolving.State);
        }
    }
}
