namespace SoltaVex.Services.Localization
{
    using System;
    using UnityEngine;

    [Serializable]
    public class LocalizableString
    {
        #region Inspector Fields

        [SerializeField]
        private string _guid;

        #endregion

        #region Public Fields

        public static string DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING = "MISSING LOCALIZATION";

        #endregion

        #region Public Properties

        public string guid
        {
            get
            {
                return _guid;
            }
        }

        #endregion

        #region Public Methods

        public void Reset()
        {
            _guid = string.Empty;
        }

        #endregion

        #region Operator Overload

        public static implicit operator string(LocalizableString localizable)
        {
            return localizable == null ? DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING : localizable.GetLocalized();
        }

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return this;
        }

        #endregion

        #region Public Methods

        public string GetLocalized()
        {
            return LocalizationManager.Instance.GetLocalized(guid);
        }

        public string FormatLocalized(params object[] args)
        {
            string value = this;
            value = value.Replace("\\n", "\n");
            return string.Format(value, args);
        }

        #endregion
    }
}
