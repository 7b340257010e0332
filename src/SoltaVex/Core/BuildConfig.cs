/*
 * Holds build-wide constants that both asset sources use to build bundle paths, plus two
 * serialized path fields hidden from the inspector, of which only the non-dev one is exposed.
 */
using UnityEngine;
using SoltaVex.Services.Debugging;
using SoltaVex.Core;
using SoltaVex.ThirdParty.TaskManager;
using SoltaVex.ThirdParty;

namespace SoltaVex.Core
{
    [System.Serializable]
    public class BuildConfig : ScriptableObject
    {
        /// <summary>
        /// Used as the platform folder in both the local and the online bundle paths.
        /// </summary>
        public const string PLATFORM = "Android";
        public const string ENVIRONMENT = "PROD";

        public const string BUNDLE_FOLDER = "AssetBundles";
        
        public const string CONFIG_NAME = "BuildConfig";

        [SerializeField, HideInInspector]
        private string _assetManagerDataPathDev = string.Empty;
        [SerializeField, HideInInspector]
        private string _assetManagerDataPath    = string.Empty;

        public string AssetManagerDataPath { get { return _assetManagerDataPath; } }
    }
}
