// Stand-in for Unity's UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode. Scenes are not written
// (no scene files): loading a scene finishes the operation, makes that scene the active one and creates, as its root
// objects, copies of the prefab assets in Resources/Scenes/<scene name>/ (the objects whose data fields the game
// needs); the host creates the first scene's objects. The load completes on the next frame, as Unity's async load at its quickest: in
// Single mode the root objects of the scene left behind that aren't marked DontDestroyOnLoad are destroyed and
// Time.timeSinceLevelLoad starts again from 0; Additive mode keeps everything.
using System.Collections;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string m_name;
        internal bool m_loaded;
        public string name { get { return m_name ?? ""; } }
    }

    public static class SceneManager
    {
        static Scene s_active = new Scene { m_loaded = true };

        public static Scene GetActiveScene() { return s_active; }
        internal static void Reset() { s_active = new Scene { m_loaded = true }; }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Coroutines.Start(null, Load(op, sceneName, mode), null);
            return op;
        }

        static IEnumerator Load(AsyncOperation op, string sceneName, LoadSceneMode mode)
        {
            op.m_progress = 0.9f;
            yield return null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.AllGameObjects().Where(g => g.transform.parent == null && !g.m_dontDestroyOnLoad).ToArray())
                    Object.Destroy(go);
                Time.timeSinceLevelLoad = 0f;
                s_active = new Scene { m_name = sceneName, m_loaded = true };
            }
            foreach (var root in Resources.LoadAll<GameObject>("Scenes/" + sceneName)) Object.Instantiate(root).name = root.name;
            op.Complete();
        }
    }
}
