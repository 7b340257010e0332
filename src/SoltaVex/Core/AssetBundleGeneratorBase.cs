/*
 * Declares an empty abstract ScriptableObject base and one empty serializable subclass of it.
 */
using UnityEngine;

using SoltaVex.Core;

namespace SoltaVex.Core {
	[System.Serializable]
	public abstract class AssetBundleGeneratorBase : ScriptableObject {
	
	}

	[System.Serializable]
	public class FolderBundleGenerator : AssetBundleGeneratorBase {

	}
}
