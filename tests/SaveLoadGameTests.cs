/*
 * Checks saving and loading in the booted game by watching the premium wallet: a test adds gems,
 * lets the local or remote save run, changes or removes the device file or the server's copy,
 * relaunches, and reads which gem count came back. ServerGems reads the player's blob from the
 * in-process backend. WaitForRemoteAutoSave runs the game clock over the remote save period and
 * then waits in real time for the log line that reports the remote save. ChangeDeviceSave alters
 * the encrypted user data so its signature no longer matches. The credit tests queue batches on
 * the backend before relaunch, then follow the gift dialogs and the claimed flag.
 */
using System.IO;
using System.Linq;
using QuestForBuds;
using SoltaVex.Core;
using SoltaVex.GenericStore;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Save and load in the booted game: auto-save, load and merge, reset and quit, backend credits.</summary>
    public class SaveLoadGameTests : BootedGameTestBase
    {
        /// <summary>
        /// The device save file sits in the test's own data folder.
        /// </summary>
        string SaveFile { get { return Path.Combine(DataPath, "localUserData.json"); } }
        static float Gems { get { return Game.userData.wallet.GetAmount(CurrencyType.Premium); } }

        /// <summary>Gems in the blob the server holds for the player, -1 when it holds none.</summary>
        float ServerGems()
        {
            string blob = Server.backend.GetSave(PlayerID.GetPlayerID());
            // BuildFromStorage gives a pair, and its Key holds the parsed object; an empty blob
            // counts as no save.
            GSObject saved = string.IsNullOrEmpty(blob) ? null : GSObject.BuildFromStorage(blob).Key;
            // -1 means the server holds no save, or a save with no "userdata" property.
            return saved == null || !saved.HasProperty("userdata") ? -1 : saved.GetProperty<UserData>("userdata").wallet.GetAmount(CurrencyType.Premium);
        }


        /// <summary>Runs the remote auto-save period and waits until the game has its answer (a save thread left waiting
        /// would spin on after the test), then checks that the server holds the current gems.</summary>
        void WaitForRemoteAutoSave()
        {
            // The gems are taken before waiting, so a change during the wait would fail the final
            // check.
            float gems = Gems;
            bool saved = false;
            UnityEngine.Application.LogCallback onLog = (message, stackTrace, type) => saved |= message == "User data saved remotely.";
            UnityEngine.Application.logMessageReceived += onLog;
            // Game time moves the save timer; the remote save itself completes in real time, so
            // RunUntilReal then waits for the log line.
            Engine.RunSeconds(Game.remoteSaveFrequencyInSeconds);
            Assert.True(RunUntilReal(() => saved), "no remote auto-save");
            // The callback is detached again, so it does not stay attached after this test.
            UnityEngine.Application.logMessageReceived -= onLog;
            Assert.Equal(gems, ServerGems());
        }

        /// <summary>Changes one character of the device save's encrypted user data, so its signature no longer matches.</summary>
        void ChangeDeviceSave()
        {
            string file = File.ReadAllText(SaveFile);
            // 12 is the length of "userdata":" with its quotes, so i points at the first character
            // of the encrypted value.
            int i = file.IndexOf("\"userdata\":\"") + 12;
            // Writing B over an A and A over anything else always changes that character.
            File.WriteAllText(SaveFile, file.Substring(0, i) + (file[i] == 'A' ? 'B' : 'A') + file.Substring(i + 1));
        }

        /// <summary>
        /// Finds the child named field and reads its text component.
        /// </summary>
        static string Label(UnityEngine.Component dialog, string field) { return dialog.transform.Find(field).GetComponent<TMPro.TextMeshProUGUI>().text; }

        [Fact]
        public void AutoSaveWritesTheDeviceEvery5SecondsAndTheServerEvery30()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            float gems = Gems;
            WaitForLocalSave();
            // The local save has run, but the server does not yet hold the 7 extra gems, so the
            // remote save has its own, later timer.
            Assert.NotEqual(gems, ServerGems());
            WaitForRemoteAutoSave();
        }

        [Fact]
        public void ProgressComesBackFromTheServerWhenTheDeviceSaveIsGone()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            float gems = Gems;
            WaitForRemoteAutoSave();
            Engine.Quit();
            // Deleting the device file leaves the server's copy as the only save.
            File.Delete(SaveFile);

            Relaunch();
            Assert.Equal(gems, Gems);
        }

        [Fact]
        public void LoadKeepsTheNewerOfTheDeviceAndServerSaves()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            WaitForLocalSave();
            // This snapshot holds the +7 but not the +3 that the remote save receives next.
            string olderLocal = File.ReadAllText(SaveFile);
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 3);
            float gems = Gems;
            WaitForRemoteAutoSave();
            Engine.Quit();
            // Putting the older snapshot back makes the server's save the newer one at the next
            // launch.
            File.WriteAllText(SaveFile, olderLocal);

            Relaunch();   // the server's save is newer
            Assert.Equal(gems, Gems);

            Game.userData.wallet.AddAmount(CurrencyType.Premium, 5);
            gems = Gems;
            WaitForLocalSave();
            // The +5 reached only the device, so the device save is newer now, and the server
            // still lacks it.
            Relaunch();   // now the device's is
            Assert.Equal(gems, Gems);
            Assert.NotEqual(gems, ServerGems());
        }

        [Fact]
        public void ChangedDeviceSaveIsLeftOutAndTheServersProgressLoads()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            float gems = Gems;
            WaitForRemoteAutoSave();
            Engine.Quit();
            // The server holds the same gems, so the load succeeding with them shows that the
            // changed device save was left out.
            ChangeDeviceSave();

            Relaunch();
            Assert.Equal(gems, Gems);
        }

        [Fact]
        public void ResetUserDataAndQuitClearsTheSaveAndQuits()
        {
            Boot();
            float startGems = Gems;
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            WaitForRemoteAutoSave();

            Game.ResetUserDataAndQuit();
            Assert.True(Engine.quitRequested);
            Assert.Equal(0, Gems);
            // The server's copy is removed or zeroed in real time, after the quit request; -1 and
            // 0 both pass.
            Assert.True(RunUntilReal(() => ServerGems() <= 0), "the server still holds the progress");

            Relaunch();
            // Nothing saved remains, so the relaunch starts with the balance of a new player.
            Assert.Equal(startGems, Gems);
        }

        [Fact]
        public void CreditBatchFromTheServerIsGivenOnceAfterLoadAndReportedClaimed()
        {
            Boot();
            FinishTutorial();
            WaitForLocalSave();
            string player = PlayerID.GetPlayerID();
            float gems = Gems;
            // Batch id 42 gives Gold Gems, and the message is the text of the dialog shown after
            // loading.
            Server.backend.AddCreditBatch(player, 42, "Thanks for playing", "Data/Items/Gold Gems");

            Relaunch();
            Assert.True(RunUntilReal(() => Server.backend.IsCreditClaimed(player, 42)), "the credit was not reported claimed");
            // The gems rise by an amount between 5 and 10, and the user data records id 42 as
            // claimed.
            Assert.InRange(Gems, gems + 5, gems + 10);
            Assert.True(Game.userData.isCreditClaimed(42));
            Assert.True(RunUntilReal(() => UnityEngine.Object.FindObjectOfType<BasicDialog>() != null));
            BasicDialog gift = UnityEngine.Object.FindObjectOfType<BasicDialog>();
            Assert.Equal("Thanks for playing", Label(gift, "_content"));
            gift.HandleOkButtonPress();
            // Pressing OK on the message opens the item dialog.
            Assert.StartsWith("You got 10x ", Label(UnityEngine.Object.FindObjectOfType<ImageDialog>(), "_content"));
            gems = Gems;
            WaitForLocalSave();

            // The same id is queued again; because the user data already records 42 as claimed,
            // the relaunch reports it claimed without adding gems.
            Server.backend.AddCreditBatch(player, 42, "Thanks for playing", "Data/Items/Gold Gems");   // handed out again
            Relaunch();
            Assert.True(RunUntilReal(() => Server.backend.IsCreditClaimed(player, 42)), "the credit was not reported claimed");
            Assert.Equal(gems, Gems);
        }

        [Fact]
        public void TwoCreditBatchesGiveEachBatchsItemsOnce_AndShowThemOneBatchAfterTheOther()
        {
            Boot();
            FinishTutorial();
            WaitForLocalSave();
            string player = PlayerID.GetPlayerID();
            float guano = Game.userData.wallet.GetAmount(CurrencyType.Soft), gems = Gems;
            Server.backend.AddCreditBatch(player, 41, "Guano", "Data/Items/Gold Guano");
            Server.backend.AddCreditBatch(player, 42, "Gems", "Data/Items/Gold Gems");

            Relaunch();
            // Waiting for 42 is enough for both batches, since the wallet checks for both follow.
            Assert.True(RunUntilReal(() => Server.backend.IsCreditClaimed(player, 42)), "the credits were not reported claimed");
            Assert.InRange(Game.userData.wallet.GetAmount(CurrencyType.Soft), guano + 250, guano + 400);
            Assert.InRange(Gems, gems + 5, gems + 10);

            // The second batch's popup waits for the first batch's dialogs; each shows its own items.
            foreach (var gift in new[] { new[] { "Guano", "You got 400x " }, new[] { "Gems", "You got 10x " } })
            {
                BasicDialog popup = null;
                Assert.True(RunUntilReal(() => (popup = UnityEngine.Object.FindObjectsOfType<BasicDialog>().FirstOrDefault(d => Label(d, "_content") == gift[0])) != null));
                // Only one message dialog exists at a time: the second batch's message appears
                // after the first batch's item dialog is closed.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<BasicDialog>());
                popup.HandleOkButtonPress();
                ImageDialog item = UnityEngine.Object.FindObjectOfType<ImageDialog>();
                Assert.StartsWith(gift[1], Label(item, "_content"));
                item.HandleOkButtonPress();
            }
        }

        [Fact]
        public void WithTheServerDownAtStartTheGameBootsOnDeviceDataAndRemoteSavesFail_AndAChangedDeviceSaveIsReported()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            float gems = Gems;
            WaitForLocalSave();
            Engine.Quit();
            Server.Stop();

            // With the server stopped, the relaunch loads the device save.
            Relaunch();
            Assert.Equal(gems, Gems);
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 1);
            GSError error = null;
            // SaveSync reports its error through the callback, which must run before SaveSync
            // returns, since the next line reads error.
            GenericStore.instance.SaveSync(e => error = e, StoreServiceType.Remote);
            Assert.Equal(GSErrorType.SaveFailed, error.type);
            Assert.Contains("No backend session", error.message);

            // A background save waits for the backend's answer, so it reports the failure too.
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 1);
            error = null;
            bool saved = false;
            GenericStore.instance.SaveAsync(e => { error = e; saved = true; }, StoreServiceType.Remote);
            Assert.True(RunUntilReal(() => saved));
            Assert.Equal(GSErrorType.SaveFailed, error.type);

            // With a changed device save too, nothing loads, and the player is told before the game goes on.
            WaitForLocalSave();
            Engine.Quit();
            // Both saves are unusable now: the server is down and the device file is altered.
            ChangeDeviceSave();
            // The engine is reset by hand before booting again.
            Engine.Reset();
            Boot(false);
            BasicDialog sorry = null;
            Assert.True(RunUntilReal(() => (sorry = UnityEngine.Object.FindObjectOfType<BasicDialog>()) != null));
            Assert.StartsWith("We could not load your saved data", Label(sorry, "_content"));
            sorry.HandleOkButtonPress();
            // The game finishes initializing only after the player confirms the message.
            Assert.True(RunUntilReal(() => Game.isInitialized));
        }
    }
}
