namespace ElriNix
{
    /// <summary>
    /// A plain class of which the game keeps one, created on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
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
                    _instance = new T();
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
