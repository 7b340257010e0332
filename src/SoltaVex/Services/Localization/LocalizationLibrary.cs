/*
 * Holds one language's key-to-text table as a serialized dictionary inside an asset, loaded by the
 * manager from the Resources folder and indexed by key to produce display text.
 */
namespace SoltaVex.Services.Localization
{
    using System;
    using SoltaVex.Core;
    using UnityEngine;

    public class LocalizationLibrary : ScriptableObject
    {
        #region Public Classes

        [Serializable]
        public class LocalizationLookup : SerializableDictionary<string, string> { }

        #endregion

        #region Inspector Fields

        [SerializeField]
        [HideInInspector]
        private LocalizationLookup _lookUp;

        [SerializeField]
        [HideInInspector]
        private LocalizationLanguage _language;

        #endregion

        #region Public Properties

        public string this[string guid]
        {
            get
            {
                // A missing table, an absent key, and a stored null or empty value all fall
                // through to the language's rule below.
                if (_lookUp != null && _lookUp.ContainsKey(guid) && !string.IsNullOrEmpty(_lookUp[guid]))
                {
                    return _lookUp[guid];
                }

                // Reads language without a null check; the manager only ever picks libraries that
                // have one.
                return language.allowEmptyStrings ? string.Empty : LocalizableString.DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING;
            }
        }

        public LocalizationLanguage language
        {
            get
            {
                return _language;
            }
        }

        #endregion
    }
}
