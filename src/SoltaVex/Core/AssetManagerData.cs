/*
 * ScriptableObject that AssetManager loads from Resources; its checklist maps bundle generators to
 * asset sources, and the distinct values become the source list.
 */
using UnityEngine;

namespace SoltaVex.Core
{
    [System.Serializable]
    public class AssetSourceChecklist : SerializableDictionary<AssetBundleGeneratorBase, AssetSourceBase> { }

    [System.Serializable]
    public class AssetManagerData : ScriptableObject
    {
        public AssetSourceChecklist checklist = new AssetSourceChecklist();
        public const string EDITOR_MODE_KEY = "AssetManagerEditorMode";
    }
}
