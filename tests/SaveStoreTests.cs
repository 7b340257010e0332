/*
 * Tests GenericStore saving and loading by simulating game launches. Launch builds a fresh store,
 * registers the given services, initializes it and loads synchronously. Save writes a crate count
 * into the userdata entry and saves synchronously. The tests chain Save and Launch to check the
 * file on disk, tamper detection, how two saves are reconciled, handing data to a service added
 * late, the snapshot taken by a background save, and the wipe of saves from old versions. A
 * LocalStoreService given a folder keeps its save there, so two such services hold two separate
 * saves.
 */
using System;
using System.IO;
using System.Reflection;
using QuestForBuds;
using SoltaVex.GenericStore;
using SoltaVex.ThirdParty.LitJson;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Saves and loads through GenericStore and its local service.
    /// </summary>
    public class SaveStoreTests : GameTestBase
    {
        /// <summary>
        /// Save file of a LocalStoreService built without a folder; the tests read and rewrite this
        /// file directly to inspect or corrupt it.
        /// </summary>
        string SaveFile { get { return Path.Combine(DataPath, "localUserData.json"); } }

        /// <summary>A launch of the game: a new store with the given services, initialized and loaded.</summary>
        static GenericStore Launch(params IStoreService[] services)
        {
            // Nulls the private static _instance through reflection, so the GenericStore.instance
            // read below yields a new store instead of the previous launch's.
            typeof(GenericStore).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SaveLoadTests.BootFresh();
            GenericStore store = GenericStore.instance;
            foreach (IStoreService service in services) store.AddStoreService(service);
            store.Initialize();
            // error starts null, so this assert only fails when the load actually reports an
            // error.
            GSError error = null;
            store.LoadSync(e => error = e, StoreServiceType.Local);
            Assert.Null(error);
            return store;
        }

        static void Save(GenericStore store, int crates)
        {
            // Get with a factory creates the userdata entry when the store has none yet. The crate
            // count set here is the value later launches read back.
            store.Get<UserData>(() => new UserData(), "userdata").SetProperty(crates, "crates");
            // error starts non-null, so the assert passes only when SaveSync calls back with null.
            // A save that never calls back fails with the 'no answer' error.
            GSError error = new GSError(GSErrorType.SaveFailed, "no answer");
            store.SaveSync(e => error = e, StoreServiceType.Local);
            Assert.Null(error);
        }

        [Fact]
        public void LocalSaveIsEncryptedAndLoadsBackOnTheNextLaunch()
        {
            Save(Launch(new LocalStoreService()), 7);

            // The raw file must not show the property name, and userdata must be a JSON string
            // rather than an object; together these show that the entry is stored encrypted.
            string file = File.ReadAllText(SaveFile);
            Assert.DoesNotContain("crates", file);
            Assert.True(JsonMapper.ToObject(file)["userdata"].IsString);

            // A second launch with a new service must decode the file back to the saved count of
            // 7.
            GenericStore store = Launch(new LocalStoreService());
            Assert.Equal(7, store.Get<UserData>("userdata").GetProperty<int>("crates"));
        }

        [Fact]
        public void ChangedSaveFileIsReportedTamperedAndNotLoaded()
        {
            Save(Launch(new LocalStoreService()), 7);
            JsonData saved = JsonMapper.ToObject(File.ReadAllText(SaveFile));
            string userdata = saved["userdata"].GetString();
            // Changes exactly one character of the encrypted string. A string starting "Axyz"
            // becomes "Bxyz", and one starting "Qxyz" becomes "Axyz", so the text always differs
            // from what was saved.
            saved["userdata"].SetString((userdata[0] == 'A' ? "B" : "A") + userdata.Substring(1));
            File.WriteAllText(SaveFile, saved.ToJson());

            GSError error = null;
            // Loading through the service alone exposes the error type. A full launch still passes
            // Launch's no-error check but comes up without the userdata entry.
            new LocalStoreService().Load((data, e) => error = e);
            Assert.Equal(GSErrorType.SaveTampered, error.type);

            Assert.False(Launch(new LocalStoreService()).data.HasProperty("userdata"));
        }

        [Fact]
        public void LoadFromTwoSavesKeepsTheNewerOne()
        {
            // Each service gets its own folder, so the two saves don't overwrite each other.
            string older = Path.Combine(DataPath, "older"), newer = Path.Combine(DataPath, "newer");
            Directory.CreateDirectory(older);
            Directory.CreateDirectory(newer);
            Save(Launch(new LocalStoreService(older)), 1);
            // lastModified is compared after a round trip through its text, so to the second.
            System.Threading.Thread.Sleep(1100);
            Save(Launch(new LocalStoreService(newer)), 2);

            // The older save's service is listed first, so keeping the newer save can't come from
            // taking the first service's data.
            GenericStore store = Launch(new LocalStoreService(older), new LocalStoreService(newer));
            Assert.Equal(2, store.Get<UserData>("userdata").GetProperty<int>("crates"));
        }

        [Fact]
        public void LoadFromTwoSavesKeepsTheHigherPlayerLevelOverTheNewerOne()
        {
            string higher = Path.Combine(DataPath, "higher"), newer = Path.Combine(DataPath, "newer");
            Directory.CreateDirectory(higher);
            Directory.CreateDirectory(newer);
            GenericStore first = Launch(new LocalStoreService(higher));
            // Player level 3 is raised only in the first save. The second save is written later
            // with the default level, yet its crate count of 2 must lose.
            first.Get<UserData>(() => new UserData(), "userdata").wallet.SetAmount(CurrencyType.PlayerLevel, 3);
            Save(first, 1);
            Save(Launch(new LocalStoreService(newer)), 2);

            GenericStore store = Launch(new LocalStoreService(higher), new LocalStoreService(newer));
            Assert.Equal(1, store.Get<UserData>("userdata").GetProperty<int>("crates"));
        }

        [Fact]
        public void ServiceAddedAfterDataExistsIsGivenTheDataAtOnce()
        {
            string added = Path.Combine(DataPath, "added");
            Directory.CreateDirectory(added);
            GenericStore store = Launch(new LocalStoreService());
            Save(store, 7);
            // No save follows this call, so the added folder only gets the data if AddStoreService
            // writes existing data to the new service at once.
            store.AddStoreService(new LocalStoreService(added));
            Assert.Equal(7, Launch(new LocalStoreService(added)).Get<UserData>("userdata").GetProperty<int>("crates"));
        }

        /// <summary>A device service that holds each save until the test lets it go.</summary>
        class HeldStoreService : IStoreService
        {
            /// <summary>
            /// Save blocks on this event until the test sets it, which holds the background save
            /// open while the game changes its data.
            /// </summary>
            public readonly System.Threading.ManualResetEventSlim release = new System.Threading.ManualResetEventSlim();
            public bool isRemote { get { return false; } }
            /// <summary>
            /// Answers with no data and no error, so only the local service supplies data at
            /// launch.
            /// </summary>
            public void Load(Action<GSObject, GSError> onComplete) { onComplete(null, null); }
            public void Save(GSObject data, Action<GSError> onComplete) { release.Wait(); onComplete(null); }
        }

        [Fact]
        public void BackgroundSaveWritesTheDataAsItWasWhenTheSaveStarted()
        {
            var held = new HeldStoreService();
            // The held service comes before the local one; both are local services, and both take
            // part in the save below.
            GenericStore store = Launch(held, new LocalStoreService());
            store.Get<UserData>(() => new UserData(), "userdata").SetProperty(7, "crates");
            bool saved = false;
            // If SaveAsync ran the save on this thread, release.Wait would block here forever and
            // the release below would never be reached.
            store.SaveAsync(e => saved = true, StoreServiceType.Local);
            store.Set("later", new GSObject());   // the game goes on while the save runs
            held.release.Set();
            Assert.True(RunUntilReal(() => saved));

            GenericStore next = Launch(new LocalStoreService());
            Assert.Equal(7, next.Get<UserData>("userdata").GetProperty<int>("crates"));
            // "later" was set after the save began, so its absence shows that the save wrote a
            // snapshot taken at the start.
            Assert.False(next.data.HasProperty("later"));
        }

        [Fact]
        public void ItemAddedToAListSetFromATypedListIsListed()
        {
            var data = new GSObject();
            // The list is set from a typed List<string>, and adding to it afterwards must still
            // append in order.
            data.SetListProperty("names", new System.Collections.Generic.List<string> { "first" });
            data.AddItemToListProperty("second", "names");
            Assert.Equal(new[] { "first", "second" }, data.GetListProperty<string>("names"));
        }

        [Fact]
        public void SaveFromBeforeVersion050IsWipedAndStampedWithTheCurrentVersion()
        {
            GenericStore first = Launch(new LocalStoreService());
            // A client version older than 0.5.0 marks the save as one to wipe on the next load.
            first.Get<UserData>(() => new UserData(), "userdata").clientVersion = "0.4.0";
            Save(first, 7);

            // The wiped save drops the crates, sets the reset flag, doesn't count as a new install
            // and takes on the running version.
            UserData loaded = Launch(new LocalStoreService()).Get<UserData>("userdata");
            Assert.False(loaded.HasProperty("crates"));
            Assert.True(loaded.userDataReset);
            Assert.False(loaded.newInstall);
            Assert.Equal(TrackedBundleVersion.Current.version, loaded.clientVersion);
        }
    }
}
