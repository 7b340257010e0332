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

        /// <summary>A serialized field as the scene or prefab holds it.</summary>
        protected static T F<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Sets a serialized field as a scene or prefab would have.</summary>
        protected static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
