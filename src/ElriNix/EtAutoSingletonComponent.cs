using UnityEngine;

namespace ElriNix
{
    /// <summary>
    /// A component of which the game keeps one, created on a GameObject of its own on first use and
    /// kept across scenes. It doesn't rely on its own Awake: subclasses may declare theirs.
    /// </summary>
    public abstract class EtAutoSingletonComponent<T> : MonoBehaviour where T : MonoBehaviour
    {
        #region Fields
        private static T _instance;
        #endregion

        #region Properties
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        var host = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(host);
                        _instance = host.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        public static T instance
        {
            get { return Instance; }
        }
        #endregion
    }
}
