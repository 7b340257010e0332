using UnityEngine;

namespace ElriNix
{
    /// <summary>
    /// A component of which the game keeps one: the scene's instance, or one created on first use.
    /// </summary>
    public abstract class EtSingletonComponent<T> : MonoBehaviour where T : MonoBehaviour
    {
        #region Fields
        private static T _instance;
        private static bool _isQuitting;
        #endregion

        #region Properties
        /// <summary>
        /// Finds the scene's instance, or creates one on a new GameObject; none is created while the
        /// application quits.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null && !_isQuitting)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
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

        #region Methods
        /// <summary>
        /// True when an instance exists, without creating one.
        /// </summary>
        public static bool isAvailable()
        {
            return _instance != null || FindObjectOfType<T>() != null;
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
            else if (_instance != this)
            {
                Debug.LogWarning(typeof(T).Name + ": a second instance exists; the first one stays the singleton.");
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        protected virtual void OnApplicationQuit()
        {
            _isQuitting = true;
        }
        #endregion
    }
}
