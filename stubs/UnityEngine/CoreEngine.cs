// The stand-in's player loop (what the Unity player does around the scripts): the scene's objects, the lifecycle
// messages Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy/OnApplicationPause/OnApplicationQuit, frames
// and time. Not a Unity API: the host and the tests drive it through UnityStandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get { return UnityStandIn.Engine.frameCount; } }
    }
}

namespace UnityStandIn
{
    public static class Engine
    {
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly HashSet<UnityEngine.Object> s_pendingDestroy = new HashSet<UnityEngine.Object>();
        static readonly List<KeyValuePair<float, UnityEngine.Object>> s_delayedDestroy = new List<KeyValuePair<float, UnityEngine.Object>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static bool s_inFrame;

        /// <summary>Seconds one frame advances the clock by (Application.targetFrameRate sets it when positive).</summary>
        public static float frameDeltaTime = 1f / 30f;
        public static int frameCount { get; private set; }
        /// <summary>Where Application.persistentDataPath points; the UNITY_PERSISTENT_DATA_PATH variable sets it.</summary>
        public static string persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "player");
        /// <summary>The folder of Resources JSON files (src/Resources copied beside the build).</summary>
        public static string resourcesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        public static bool isDebugBuild;
        public static bool quitRequested { get; internal set; }

        internal static string FramePrefix { get { return "[frame " + frameCount + "] "; } }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] statics, as the player does at start.</summary>
        public static void Boot()
        {
            foreach (var asm in Assemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // Every static, parameterless method with the attribute runs here in one pass, in
                // reflection order, and the attribute's load type is ignored, unlike Unity, which
                // runs each one at the load phase it names.
                foreach (var m in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
                        Guard(() => m.Invoke(null, null));
            }
        }

        /// <summary>One frame: Start for new behaviours, Update, coroutines and Invokes, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            s_inFrame = true;
            try
            {
                frameCount++;
                float dt = frameDeltaTime;
                Time.unscaledDeltaTime = dt;
                Time.deltaTime = dt * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.unscaledTime += dt;
                // realtimeSinceStartup advances by the fixed frame step rather than by the wall
                // clock, unlike Unity, so WaitForSecondsRealtime here counts simulated frames.
                Time.realtimeSinceStartup += dt;
                Time.timeSinceLevelLoad += Time.deltaTime;

                for (int pass = 0; pass < 16; pass++)
                {
                    var toStart = LiveBehaviours().Where(b => !b.m_started).ToArray();
                    if (toStart.Length == 0) break;
                    foreach (var b in toStart)
                    {
                        if (b.m_started || !b.m_live) continue;
                        b.m_started = true;
                        var r = Call(b, "Start", null);
                        if (r is IEnumerator e && b is MonoBehaviour mb && !mb.m_destroyed) mb.StartCoroutine(e);
                    }
                }
                // FixedUpdate runs exactly once per frame here, before Update and with
                // Time.deltaTime at the frame step, unlike Unity, which calls it as many times as
                // fixedDeltaTime fits into the elapsed time, possibly none.
                foreach (var b in LiveBehaviours().Where(b => b.m_started).ToArray()) if (b.m_live) Call(b, "FixedUpdate", null);
                foreach (var b in LiveBehaviours().Where(b => b.m_started).ToArray()) if (b.m_live) Call(b, "Update", null);
                Coroutines.RunInvokes();
                Coroutines.Resume(false);
                foreach (var b in LiveBehaviours().Where(b => b.m_started).ToArray()) if (b.m_live) Call(b, "LateUpdate", null);
                Coroutines.Resume(true);
                foreach (var d in s_delayedDestroy.Where(d => d.Key <= Time.time).ToArray()) { s_delayedDestroy.Remove(d); s_pendingDestroy.Add(d.Value); }
            }
            finally
            {
                s_inFrame = false;
                foreach (var o in s_pendingDestroy.ToArray()) DestroyNow(o);
                s_pendingDestroy.Clear();
            }
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Step(); }
        public static void RunSeconds(float seconds) { Run(Math.Max(1, (int)Math.Ceiling(seconds / frameDeltaTime))); }
        /// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Step(); }
            return condition();
        }

        public static void Pause(bool paused) { foreach (var b in AllBehaviours().OfType<MonoBehaviour>().ToArray()) if (b.m_awoken) Call(b, "OnApplicationPause", paused); }
        public static void Focus(bool focused) { foreach (var b in AllBehaviours().OfType<MonoBehaviour>().ToArray()) if (b.m_awoken) Call(b, "OnApplicationFocus", focused); }
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            foreach (var b in AllBehaviours().OfType<MonoBehaviour>().ToArray()) if (b.m_awoken) Call(b, "OnApplicationQuit", null);
        }

        /// <summary>Clears the scene, the caches, the clock and the engine's static state (log listeners, opened URLs,
        /// touches, active scene), for a fresh start in the same process.</summary>
        public static void Reset()
        {
            foreach (var go in s_gameObjects.ToArray()) MarkDestroyed(go);
            s_gameObjects.Clear();
            s_scriptables.Clear();
            s_pendingDestroy.Clear();
            s_delayedDestroy.Clear();
            Coroutines.Clear();
            Assets.Clear();
            PlayerPrefs.Reload();
            Application.Reset();
            UnityEngine.SceneManagement.SceneManager.Reset();
            frameCount = 0;
            Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0f;
            Time.timeScale = 1f;
            quitRequested = false;
        }

        // ---- object registry ----
        internal static void Register(GameObject go) { s_gameObjects.Add(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return s_gameObjects.Where(g => !g.m_destroyed && !g.m_isAsset); }
        internal static IEnumerable<Behaviour> AllBehaviours() { return AllGameObjects().SelectMany(g => g.m_components).OfType<Behaviour>().Where(b => !b.m_destroyed); }
        static IEnumerable<Behaviour> LiveBehaviours() { return AllBehaviours().Where(b => b.m_live); }
        internal static int RootIndex(Transform t) { return AllGameObjects().Where(g => g.transform.m_parent == null).ToList().IndexOf(t.gameObject); }
        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                return AllGameObjects().Where(g => g.transform.m_parent == null && g.name == parts[0] && g.activeInHierarchy)
                    .Select(g => g.transform.Find(parts[1])).FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy)?.gameObject;
            }
            return AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        internal static IEnumerable<UnityEngine.Object> FindObjects(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type)) return AllGameObjects().Where(g => g.activeInHierarchy).Cast<UnityEngine.Object>();
            var comps = AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).Cast<UnityEngine.Object>();
            return comps.Concat(s_scriptables.Where(s => !s.m_destroyed && type.IsInstanceOfType(s)));
        }
        /// <summary>The loaded assemblies, the scripts' (Assembly-CSharp) among them, as the player loads it at start.</summary>
        static Assembly[] Assemblies()
        {
            try { Assembly.Load("Assembly-CSharp"); } catch (IOException) { }
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        internal static Type FindType(string name)
        {
            foreach (var asm in Assemblies())
            {
                var t = asm.GetType(name, false);
                if (t != null) return t;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                var t = types.FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            return null;
        }

        // ---- components and activation ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            Placeholders.Fill(c);
            RefreshActivation(go);
            return c;
        }

        internal static Component CreateComponentRaw(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            return c;
        }

        internal static void SetAsset(GameObject root, bool isAsset)
        {
            foreach (var g in root.Subtree(true)) g.m_isAsset = isAsset;
        }

        /// <summary>Brings every behaviour below go in line with its active state: Awake, OnEnable, OnDisable.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            foreach (var g in go.Subtree(true).ToArray())
            {
                if (g.m_destroyed) continue;
                bool active = !g.m_isAsset && g.activeInHierarchy;
                foreach (var b in g.m_components.OfType<Behaviour>().ToArray())
                {
                    if (b.m_destroyed) continue;
                    if (active && !b.m_awoken && g.activeInHierarchy)
                    {
                        b.m_awoken = true;
                        Call(b, "Awake", null);
                    }
                    bool desired = !g.m_isAsset && g.activeInHierarchy && b.m_enabled && !b.m_destroyed;
                    if (desired && !b.m_live) { b.m_live = true; Call(b, "OnEnable", null); }
                    else if (!desired && b.m_live) { b.m_live = false; Call(b, "OnDisable", null); }
                }
                if (!g.activeInHierarchy) Coroutines.StopFor(g);
            }
        }

        // ---- assets ----
        internal static UnityEngine.Object CreateAsset(Type type)
        {
            var o = (UnityEngine.Object)Activator.CreateInstance(type, true);
            if (o is ScriptableObject so) s_scriptables.Add(so);
            return o;
        }
        internal static void AwakeAsset(ScriptableObject so)
        {
            Placeholders.Normalize(so, 0);
            Call(so, "Awake", null);
            Call(so, "OnEnable", null);
        }

        // ---- destruction ----
        internal static void Destroy(UnityEngine.Object obj, float t)
        {
            // A zero-delay Destroy made outside Step takes effect at once, like DestroyImmediate,
            // whereas Unity always defers it to the end of the current frame.
            if (t > 0f) s_delayedDestroy.Add(new KeyValuePair<float, UnityEngine.Object>(Time.time + t, obj));
            else if (s_inFrame) s_pendingDestroy.Add(obj);
            else DestroyNow(obj);
        }

        internal static void DestroyNow(UnityEngine.Object obj)
        {
            if (obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = go.Subtree(true).ToArray();
                    var behaviours = tree.SelectMany(g => g.m_components).OfType<Behaviour>().ToArray();
                    foreach (var b in behaviours) if (b.m_live) { b.m_live = false; Call(b, "OnDisable", null); }
                    foreach (var b in behaviours) if (b.m_awoken && !b.m_destroyed) Call(b, "OnDestroy", null);
                    if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                    foreach (var g in tree) { Coroutines.StopFor(g); MarkDestroyed(g); }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b2)
                    {
                        if (b2.m_live) { b2.m_live = false; Call(b2, "OnDisable", null); }
                        if (b2.m_awoken) Call(b2, "OnDestroy", null);
                    }
                    if (c is MonoBehaviour mb) { Coroutines.Stop(mb, x => true); Coroutines.CancelInvoke(mb, null); }
                    c.m_destroyed = true;
                    c.gameObject?.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable", null);
                    Call(so, "OnDestroy", null);
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            foreach (var c in go.m_components) c.m_destroyed = true;
            s_gameObjects.Remove(go);
        }

        // ---- messages ----
        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(UnityEngine.Object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
            return s_methods[key] = m;
        }

        static object Call(object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return null;
            return Guard(() => m.Invoke(target, arg == null ? null : new[] { arg }));
        }

        internal static object CallByName(MonoBehaviour target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + target.GetType().Name); return null; }
            return Guard(() => m.Invoke(target, arg == null ? null : new[] { arg }));
        }

        internal static bool SendMessage(MonoBehaviour target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, 1) ?? FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            Guard(() => m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }));
            return true;
        }

        static object Guard(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
    }
}
