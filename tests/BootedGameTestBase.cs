using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuestForBuds;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Boots the game as the host does: the server stand-in with every request pointed at it, the loader and the game
    /// controller from their prefab assets, then frames until the game manager is initialized. Each boot starts as a new
    /// process would: the game's static state is set back to its initial values first.
    /// </summary>
    public abstract class BootedGameTestBase : GameTestBase
    {
        protected ServerStandIn.Server Server;
        DateTime _bootTime;
        protected static CdGameManager Game { get { return CdGameManager.Instance; } }

        protected void Boot(bool waitForInitialized = true)
        {
            if (Server == null)
            {
                Server = new ServerStandIn.Server { contentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content") };
                Server.Start(0);
                Network.serverRedirect = "http://127.0.0.1:" + Server.port;
            }
            ResetGameStatics();
            Engine.Boot();
            var loader = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Loader"));
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Controller"), loader.transform);
            if (waitForInitialized) Assert.True(RunUntilReal(() => CdGameManager.isAvailable() && Game.isInitialized), "the game did not finish booting");
            _bootTime = DateTime.Now;
        }

        /// <summary>Accepts the terms of service and taps through the first-run tutorial, as a new player does.</summary>
        protected void FinishTutorial()
        {
            UnityEngine.Object.FindObjectOfType<TermOfServiceDialog>().HandleAcceptPressed();
            UnityEngine.Object.FindObjectOfType<PlotPointDialog>().HandlePlayerTap();
            Assert.True(RunUntilReal(() => Game.isTutorialComplete && !PlotPointDialog.isPlotPointSequenceRunning, 5), "the tutorial did not finish");
        }

        /// <summary>Runs game time past the local auto-save period, so a save of what changed before the call starts,
        /// then waits until the save threads are done writing (the game saves on a timer only, not on quit).</summary>
        protected void WaitForLocalSave()
        {
            string file = Path.Combine(DataPath, "localUserData.json");
            DateTime before = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            // Saves are told apart by their time to the second (GenericStore.CompareData): one made in the boot's
            // second would tie with the save the boot itself made.
            var sinceBoot = DateTime.Now - _bootTime;
            if (sinceBoot.TotalSeconds < 1.5) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.5) - sinceBoot);
            Engine.RunSeconds(Game.localSaveFrequencyInSeconds + 1);
            DateTime last = DateTime.MinValue, stableSince = DateTime.Now, end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                DateTime now = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (now != last || !Written(file)) { last = now; stableSince = DateTime.Now; }
                if (now > before && (DateTime.Now - stableSince).TotalMilliseconds > 200) return;
                System.Threading.Thread.Sleep(10);
            }
            Assert.Fail("no local save");
        }

        static bool Written(string file)
        {
            try { using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None)) return true; }
            catch (IOException) { return false; }
        }

        /// <summary>Quits and starts the game again on the same saved data, as a relaunch does.</summary>
        protected void Relaunch()
        {
            Engine.Quit();
            Engine.Reset();
            // A save thread of the closed session may still be writing; a process exit would have ended it.
            string file = Path.Combine(DataPath, "localUserData.json");
            System.Threading.Thread.Sleep(100);
            for (int i = 0; i < 100 && File.Exists(file) && !Written(file); i++) System.Threading.Thread.Sleep(10);
            Boot();
        }

        /// <summary>Static fields of the game's classes back to their initial values, as in a new process.</summary>
        static void ResetGameStatics()
        {
            var asm = typeof(CdGameManager).Assembly;
            var types = asm.GetTypes().Where(t => !t.IsGenericTypeDefinition).ToList();
            types.AddRange(types.SelectMany(t => BaseTypes(t)).Where(b => b.IsGenericType && b.Assembly == asm && !b.ContainsGenericParameters).Distinct().ToList());
            foreach (var t in types.Distinct())
            {
                var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral).ToArray();
                if (fields.Length == 0) continue;
                foreach (var f in fields) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                t.TypeInitializer?.Invoke(null, null);
            }
        }

        static System.Collections.Generic.IEnumerable<Type> BaseTypes(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType) yield return b;
        }

        public override void Dispose()
        {
            Engine.Quit();
            base.Dispose();
            Server?.Stop();
            Network.serverRedirect = null;
        }
    }
}
