/*
 * Turns a serialized key into display text: converting a LocalizableString to string asks the
 * lazily created LocalizationManager singleton, which picks one LocalizationLibrary on first use
 * and indexes it by the key. A null reference and a missing library both yield the shared fallback
 * text instead of throwing. ToString and FormatLocalized both go through the implicit conversion.
 */
namespace SoltaVex.Services.Localization
{
    using System;
    using System.Linq;
    using UnityEngine;

    [Serializable]
    public class LocalizableString
    {
        #region Inspector Fields

        [SerializeField]
        private string _guid;

        #endregion

        #region Public Fields

        /// <summary>
        /// Returned for a null reference, when no library can be found, and by a library for
        /// unknown or empty entries unless its language allows empty strings.
        /// </summary>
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
            // Only a null reference gets the fallback here; a non-null instance defers to the
            // manager for any missing-key handling.
            return localizable == null ? DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING : localizable.GetLocalized();
        }

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            // Returning this invokes the implicit conversion, so ToString yields the localized
            // text rather than the type name.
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
            // Stored text may hold literal backslash-n pairs; they become real newlines before
            // formatting, so "Hi {0}\\nBye" with "Ann" yields "Hi Ann" and "Bye" on two lines.
            value = value.Replace("\\n", "\n");
            // string.Format throws a FormatException if the text refers to more arguments than
            // were passed or has unbalanced braces.
            return string.Format(value, args);
        }

        #endregion
    }

    public class LocalizationManager
    {
        #region Vars

        /// <summary>
        /// Resources folder that holds one LocalizationLibrary per language.
        /// </summary>
        public const string LIBRARIES_PATH = "Localization";

        private static LocalizationManager _instance;
        private LocalizationLibrary _library;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so the only instance comes from Instance.
        /// </summary>
        private LocalizationManager()
        {
        }

        #endregion

        #region Public Properties

        public static LocalizationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocalizationManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The library of the device's language, else the English one, else the first one in
        /// LIBRARIES_PATH; looked up on first use.
        /// </summary>
        public LocalizationLibrary library
        {
            get
            {
                if (_library == null)
                {
                    // Libraries with no language asset are dropped so the matching below never
                    // reads systemLanguage through null.
                    LocalizationLibrary[] libraries = Resources.LoadAll<LocalizationLibrary>(LIBRARIES_PATH).Where(x => x.language != null).ToArray();
                    // For a German device with English and French libraries, the second test picks
                    // English. With no libraries the result stays null, and LoadAll runs again on
                    // every later lookup.
                    _library = libraries.FirstOrDefault(x => x.language.systemLanguage == Application.systemLanguage)
                        ?? libraries.FirstOrDefault(x => x.language.systemLanguage == SystemLanguage.English)
                        ?? libraries.FirstOrDefault();
                }

                return _library;
            }
        }

        #endregion

        #region Public Methods

        public string GetLocalized(string guid)
        {
            return library == null ? LocalizableString.DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING : library[guid];
        }

        #endregion
    }
}
