/*
 * Declares an empty ScriptableObject asset type with no fields or behavior.
 */
namespace SoltaVex.Services.Localization
{
    using UnityEngine;

    public class AssetLocalizationEditorInfo : ScriptableObject
    {
    }
}
