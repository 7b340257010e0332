using System;
using System.IO;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts on an empty scene, a fresh clock and its own persistent data folder.</summary>
    public abstract class GameTestBase : IDisposable
    {
        protected readonly string DataPath;

        protected GameTestBase()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "qfb-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Engine.persistentDataPath = DataPath;
            Engine.Reset();
        }

        /// <summary>Runs frames until the condition holds, letting wall-clock time pass (threads, HTTP, DateTime.Now).</summary>
        protected static bool RunUntilReal(Func<bool> condition, double seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
