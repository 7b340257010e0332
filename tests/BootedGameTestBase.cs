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
            var loader = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Loader"));
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Game Controller"), loader.transform);
            if (waitForInitialized) Assert.True(RunUntilReal(() => CdGameManager.isAvailable() && Game.isInitialized), "the game did not finish booting");
        }

        /// <summary>Quits and starts the game again on the same saved data, as a relaunch does.</summary>
        protected void Relaunch()
        {
            Engine.Quit();
            Engine.Reset();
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
