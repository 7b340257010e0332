/*
 * Defines a per-language asset holding the Unity SystemLanguage used to match the device language
 * when a library is chosen, and a flag deciding whether unknown or empty entries read as empty
 * text or as the shared fallback.
 */
using UnityEngine;

namespace SoltaVex.Services.Localization
{
    [System.Serializable]
    public class LocalizationLanguage : ScriptableObject
    {
        [SerializeField]
        [Tooltip("If left unchecked, \"\" will be replaced with \"MISSING LOCALIZATION\"")]
        private bool _allowEmptyStrings;

        [SerializeField]
        [Tooltip("The Unity SystemLanguage for this language.")]
        private SystemLanguage _systemLanguage;

        public bool allowEmptyStrings
        {
            get
            {
                return _allowEmptyStrings;
            }
        }

        public SystemLanguage systemLanguage
        {
            get
            {
                return _systemLanguage;
            }
        }
    }
}
