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

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
