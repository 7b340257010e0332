using System.IO;

namespace SoltaVex.Core
{
	///<summary> 
    ///AssetBundle saving/loading class.
	///</summary>
	public class AssetBundleSave
	{		
		///<summary>Manifest file extension as ".manifest".</summary>
        public const string MANIFEST_EXTENSION = ".manifest";

        ///<summary>The filepath of the bundle contents</summary>
        public string path;
        
        ///<summary>The actual asset bundle data.</summary>
        public byte[] bundle;
        
        ///<summary>The Unity generated manifest for a bundle.</summary>
        public string manifest;

        ///<summary>Constructor</summary>
        ///<param name="filePath">The file path to where the bundle will be saved.</param>
        ///<param name="bundleBytes">The actual bytes of the asset bundle contents.</param>
        ///<param name="manifestContents">The text contents of the manifest associated with bundle.</param>
        public AssetBundleSave(string filePath, byte[] bundleBytes, string manifestContents)
        {
            this.path = filePath;
            this.bundle = bundleBytes;
            this.manifest = manifestContents;
        }

        ///<summary>Saves out the asset bundle contents and associated manifest.</summary>
        public void Save()
        {
            // Nothing is written unless both the bundle bytes and a non-empty manifest are
            // present, so a bundle file is never saved without its manifest.
            if (this.bundle == null || string.IsNullOrEmpty(this.manifest)) return;

            // FileMode.Create overwrites any existing bundle file at this path.
            using (var fileStream = new FileStream(this.path, FileMode.Create))
            {
                fileStream.Write(this.bundle, 0, this.bundle.Length);
            }

            // The manifest sits beside the bundle as the same path plus ".manifest", e.g. "a/b"
            // becomes "a/b.manifest".
            using (var sw = new StreamWriter(this.path + MANIFEST_EXTENSION))
            {
                sw.Write(this.manifest);
            }
        }
	}
}
