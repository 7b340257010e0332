using UnityEngine;

namespace ElriNix
{
    /// <summary>
    /// A component of which the game keeps one, configured on a prefab: the scene's instance, or a copy
    /// of the prefab at Resources/&lt;type name&gt; on first use.
    /// </summary>
    public abstract class EtSingletonPrefab<T> : MonoBehaviour where T : MonoBehaviour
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
                        var prefab = Resources.Load<GameObject>(typeof(T).Name);
                        _instance = prefab != null ? Instantiate(prefab).GetComponent<T>() : null;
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
        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
        #endregion
    }
}
