/*
 * Abstracts where asset bundles come from: a base class fixes a coroutine API for loading a
 * manifest and for loading, downloading and sizing bundles, and two sources implement it. One
 * source reads bundles shipped under streaming assets. The other fetches bundles from a remote
 * endpoint through Unity's bundle cache and keeps a copy of the last manifest on disk. Callers run
 * Initialize first, which sets the bundle base path and clears the manifest, then LoadManifest;
 * LoadAllAssets, GetDownloadSize and the online bundle calls all read the manifest, so they need
 * it loaded. Results come back through callbacks, and most failures are handed to onError as an
 * exception, after which the coroutine stops without calling its success callback.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SoltaVex.Core;
using SoltaVex.ThirdParty.TaskManager;
using SoltaVex.Services.Debugging;

namespace SoltaVex.Core {

    /// <summary>
    /// Subclasses set _pathToBundles in Initialize and assign the manifest in LoadManifest; the
    /// shared helpers below depend on both.
    /// </summary>
    public abstract class AssetSourceBase : ScriptableObject {

        /// <summary>
        /// NonSerialized keeps the loaded manifest out of the asset's saved data, so it starts null
        /// each run and has to be loaded again.
        /// </summary>
        [System.NonSerialized]
        protected AssetBundleManifest _manifest;

        public AssetBundleManifest manifest {
            get { return _manifest; }
            protected set { _manifest = value; }
        }

        /// <summary>
        /// Becomes true once LoadManifest assigns a manifest and false again whenever Initialize
        /// clears it; the loaders also check it right after LoadAsset, whose "as" cast gives null
        /// for an asset of the wrong type.
        /// </summary>
        public bool isReady { get { return _manifest != null; } }
        /// <summary>
        /// Base folder or URL ending in "/" once Initialize has run; manifest and bundle names are
        /// appended to it directly.
        /// </summary>
        protected string _pathToBundles = string.Empty;

        public abstract void Initialize(string assetVersionOverride);
        /// <summary>
        /// Both implementations return an empty list while no manifest is loaded.
        /// </summary>
        public abstract List<string> GetLocallyAvailableBundles();

        public abstract IEnumerator LoadManifest(System.Action onManifestLoaded, System.Action<System.Exception> onError);
        public abstract IEnumerator LoadBundle(string bundleName, System.Action<AssetBundle> onBundlesLoaded, System.Action<System.Exception> onError, System.Action<float> onProgress);
        /// <summary>
        /// Fetches a bundle without keeping it loaded; the callback gets the bundle name from the
        /// online source and an empty string from the local one.
        /// </summary>
        public abstract IEnumerator DownloadBundle(string bundleName, System.Action<string> onBundlesDownloaded, System.Action<System.Exception> onError, System.Action<float> onProgress);
        /// <summary>
        /// Reports how many bytes are still to be fetched for one bundle, or 0 when nothing needs
        /// downloading.
        /// </summary>
        public abstract IEnumerator GetDownloadSize(string bundleName, System.Action<long> onComplete, System.Action<System.Exception> onError);

        /// <summary>
        /// Loads every bundle the manifest lists and hands them over together at the end. The
        /// manifest must already be loaded, because GetAllAssetBundles is called on it without a
        /// check. A bundle whose load goes to onError is never added, so the list can be shorter
        /// than the manifest.
        /// </summary>
        public virtual IEnumerator LoadAllAssets(System.Action<List<AssetBundle>> onBundlesLoaded, System.Action<System.Exception> onError) {
            List<AssetBundle> allBundles = new List<AssetBundle>();
            string[] bundleNames = manifest.GetAllAssetBundles();
            for (int i = 0; i < bundleNames.Length; i++) {

                string bundle = bundleNames[i];
                // Skips a name that is already in the list; this works because LoadBundle renames
                // each bundle to the requested name.
                if (allBundles.FindIndex((asset) => { return asset.name == bundle; }) < 0) {
                    // Each load is handed to TaskManager and the loop yields on what Start
                    // returns; progress is passed as null, which both LoadBundle implementations
                    // check before reporting.
                    yield return TaskManager.CreateTask(LoadBundle(bundle, (assetBundle) => {
                        allBundles.Add(assetBundle);
                    }, onError, null)).Start();
                }
            }
            // Invoked once after the loop with the bundles that were collected; unlike most
            // callbacks here it is not null-checked, so callers must supply it.
            onBundlesLoaded(allBundles);
        }

        /// <summary>
        /// Joins the base path and the name with no separator. For a local source named Levels,
        /// "ui" becomes streamingAssetsPath + "/AssetBundles/Android/Levels/ui". Before Initialize
        /// the base is empty and the bare name is returned.
        /// </summary>
        public string CreateBundleUrl(string bundleName) {
            return _pathToBundles + bundleName;
        }
    }

    /// <summary>
    /// Exception that records which source raised it, so a handler can reach that source through
    /// the source property.
    /// </summary>
    public class AssetSourceException : System.Exception {

        AssetSourceBase _source;
        public AssetSourceBase source { get { return _source; } }
        public AssetSourceException(AssetSourceBase thrower) {
            _source = thrower;
        }

        public AssetSourceException(AssetSourceBase thrower, string message) : base(message) {
            _source = thrower;
        }

        public AssetSourceException(AssetSourceBase thrower, string message, System.Exception inner) : base(message, inner) {
            _source = thrower;
        }

        /// <summary>
        /// The source is not restored from the serialized data; it has to be passed in like in the
        /// other constructors.
        /// </summary>
        public AssetSourceException(AssetSourceBase thrower, System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
            _source = thrower;
        }
    }

    /// <summary>
    /// Reads bundles packaged in the app's streaming assets folder; nothing is downloaded, so
    /// DownloadBundle does nothing and sizes are 0.
    /// </summary>
    public class LocalAssetSource : AssetSourceBase {

        public override void Initialize(string assetVersionOverride) {
            // Builds the path from the BuildConfig constants and the asset's own name, e.g.
            // streamingAssetsPath/AssetBundles/Android/Levels/; the manifest bundle has the same
            // name, so it sits at that folder plus the name.
            _pathToBundles = Application.streamingAssetsPath + "/" + BuildConfig.BUNDLE_FOLDER + "/" + BuildConfig.PLATFORM + "/" + name + "/";
            _manifest = null;
        }

        public override IEnumerator LoadManifest(System.Action onManifestLoaded, System.Action<System.Exception> onError) {

            string path = _pathToBundles + name;
            using (WWW www = new WWW(path)) {
                // Yielding on the WWW object suspends the coroutine until the read has finished.
                yield return www;
                if (string.IsNullOrEmpty(www.error) == false) {
                    if (onError != null)
                        onError(new System.Resources.MissingManifestResourceException("[LocalAssetSource] www error caught on local manifest at " + path + ". Error: " + www.error));
                    yield break;
                }

                // Reads the asset named AssetBundleManifest from the manifest bundle; a wrong type
                // becomes null through the cast, and the check below catches that.
                manifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                if (!isReady) {
                    if (onError != null)
                        onError(new System.TypeLoadException("[LocalAssetSource] while grabbing the manifest at " + path + ", a type other than AssetBundleManifest was found"));
                    yield break;
                }
                // Unload(false) frees the bundle but keeps objects already loaded from it, so the
                // manifest stays usable.
                www.assetBundle.Unload(false);
            }

            // Reached only on success, since each error branch above exits with yield break.
            if(onManifestLoaded != null)
                onManifestLoaded();
        }

        public override List<string> GetLocallyAvailableBundles() {
            if (manifest != null)
                return new List<string>(manifest.GetAllAssetBundles());
            return new List<string>();
        }

        public override IEnumerator LoadBundle(string bundleName, System.Action<AssetBundle> onBundlesLoaded, System.Action<System.Exception> onError, System.Action<float> onProgress) {
            using (WWW www = new WWW(_pathToBundles + bundleName)) {
                // Reports progress once per frame while the read is running.
                while (!www.isDone) {
                    if (onProgress != null)
                        onProgress(www.progress);
                    yield return null;
                }

                if (string.IsNullOrEmpty(www.error) == false) {
                    if (onError != null)
                        onError(new System.IO.IOException("[LocalAssetSource] Bundle: " + bundleName + " could not be loaded. Error: " + www.error));
                    yield break;
                }

                // Giving the bundle the requested name is what lets LoadAllAssets match bundles it
                // has already added.
                www.assetBundle.name = bundleName;
                if (onBundlesLoaded != null)
                    onBundlesLoaded(www.assetBundle);
            }
        }

        public override IEnumerator DownloadBundle(string bundleName, System.Action<string> onBundlesDownloaded, System.Action<System.Exception> onError, System.Action<float> onProgress) {
            // Yields once, so the warning and the callback happen on a later step of the coroutine
            // rather than on its first.
            yield return null;
            SoltaVex.Services.Debugging.Debug.LogWarning("[LocalAssetSource] an attempt to download a local assetbundle was made... Doing nothing");
            if (onBundlesDownloaded != null)
                onBundlesDownloaded(string.Empty);
        }

        public override IEnumerator GetDownloadSize(string bundleName, System.Action<long> onComplete, System.Action<System.Exception> onError) {
            // Only membership in the manifest is checked; local bundles need no download, so every
            // listed name reports 0. onError and onComplete are called without null checks, so
            // both must be supplied.
            if (System.Array.IndexOf(manifest.GetAllAssetBundles(), bundleName) == -1) {
                onError(new System.Collections.Generic.KeyNotFoundException("[OnlineAssetSource] Bundle name: " + bundleName + " not found in manifest"));
                yield break;
            }
            onComplete(0);
        }
    }

    /// <summary>
    /// Fetches bundles from a remote endpoint under a versioned folder, keeps them in Unity's
    /// bundle cache and saves the last fetched manifest on disk for use offline.
    /// </summary>
    public class OnlineAssetSource : AssetSourceBase {

        /// <summary>
        /// Appended to the asset's name to form the PlayerPrefs key for the stored version, e.g. an
        /// asset named Levels uses LevelsLastVersionDownloaded.
        /// </summary>
        public const string LAST_VERSION_PREFS = "LastVersionDownloaded";

        public string   devAssetsEndpoint               = "INVALID";
        public string   stageAssetsEndpoint             = "INVALID";
        public string   prodAssetsEndpoint              = "INVALID";
        /// <summary>
        /// Version folder requested from the endpoint; Initialize may replace it with an override
        /// or with the stored version.
        /// </summary>
        public string   version                         = "1.0.0";
        /// <summary>
        /// When true, a version that differs from the stored one has to be fetched online, and a
        /// failed fetch ends in an error instead of falling back to the saved manifest.
        /// </summary>
        public bool     versionChangeForcesUpdate       = true;

        /// <summary>
        /// File where LoadManifest writes the raw bytes of the manifest bundle; set by Initialize.
        /// </summary>
        string _cachedManifestPath                      = string.Empty;

        /// <summary>
        /// Stored version, "0.0.0" when none was saved; each access reads or writes PlayerPrefs.
        /// </summary>
        string cachedAssetVersion {
            get { return PlayerPrefs.GetString(name + LAST_VERSION_PREFS, "0.0.0"); }
            set { PlayerPrefs.SetString(name + LAST_VERSION_PREFS, value); }
        }

        public override void Initialize(string assetVersionOverride) {
            // System.Version parses both strings, so a stored value or an override that is not a
            // valid version string throws here.
            System.Version currentVersion = new System.Version(cachedAssetVersion);
            System.Version overrideVersion = string.IsNullOrEmpty(assetVersionOverride) ? VERSION_ZERO : new System.Version(assetVersionOverride); 
            // The override wins only when it is strictly newer. With cached 1.2.0, an override of
            // 1.3.0 is used, and stored once its manifest has loaded. An override of 1.1.0 is
            // ignored, and 1.2.0 is used.
            if (overrideVersion > currentVersion) {
                version = assetVersionOverride;
            }
            else if(currentVersion != VERSION_ZERO) // only use the cached version if it's been set and we aren't overriding it
                version = cachedAssetVersion;
            // The saved manifest is named after the asset, e.g.
            // persistentDataPath/LevelsManifest.dat.
            _cachedManifestPath = Application.persistentDataPath + "/" + name + "Manifest.dat";
            // With version 1.3.0 and name Levels, bundles resolve under prodAssetsEndpoint +
            // "AssetBundles/Android/1.3.0/Levels/".
            string assetSubFolder = "AssetBundles/" + BuildConfig.PLATFORM + "/" + version + "/" + name + "/";
            _pathToBundles = prodAssetsEndpoint + assetSubFolder;

            _manifest = null;
        }

        public override IEnumerator LoadManifest(System.Action onManifestLoaded, System.Action<System.Exception> onError) {

            string onlinePath = _pathToBundles + name;
            // The online attempt is skipped while ConnectionTester reports no connection; failures
            // in it are only logged, which leaves isReady false so the fallback below decides what
            // happens.
            if (ConnectionTester.isConnected) {
                using (WWW www = new WWW(onlinePath)) {
                    yield return www;
                    if (string.IsNullOrEmpty(www.error) == true) {
                        manifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                        if (!isReady) UnityEngine.Debug.LogError("[OnlineAssetSource] During an attempt to load the manifest, the endpoint " + onlinePath + " did not return data of type AssetBundleManifest");
                        else {
                            // Saves the manifest bundle's bytes so the fallback can rebuild it
                            // with LoadFromMemoryAsync; FileMode.Create overwrites any earlier
                            // copy.
                            using (System.IO.FileStream fs = new System.IO.FileStream(_cachedManifestPath, System.IO.FileMode.Create)) {
                                fs.Write(www.bytes, 0, www.bytes.Length);
                            }

                            // Unload(false) keeps the manifest object alive after its bundle is
                            // released.
                            www.assetBundle.Unload(false);
                            // The version is stored only after a manifest has loaded and been
                            // saved, and Initialize reuses this stored value later.
                            PlayerPrefs.SetString(name + LAST_VERSION_PREFS, version);
                        }
                    } else UnityEngine.Debug.LogError("[OnlineAssetSource] Url " + onlinePath + " failed with error while attempting to download the manifest: " + www.error);
                }
            }

            if (!isReady) {

                // The saved copy is used when offline, when version changes do not force updates,
                // or when the stored version equals the requested one. Example: online, forcing
                // on, stored 1.2.0, requested 1.3.0 and the fetch failed; none of the three holds,
                // so the else branch reports an AssetSourceException.
                if (!ConnectionTester.isConnected || !versionChangeForcesUpdate || cachedAssetVersion == version) {
                    if (System.IO.File.Exists(_cachedManifestPath)) {
                        using (System.IO.FileStream fs = new System.IO.FileStream(_cachedManifestPath, System.IO.FileMode.Open)) {
                            byte[] data = new byte[fs.Length];
                            fs.Read(data, 0, (int)fs.Length);

                            // Rebuilds the manifest bundle from the saved bytes and waits for the
                            // load to finish.
                            AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(data);
                            yield return request;

                            _manifest = request.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                            if (!isReady) {
                                if (onError != null)
                                    onError(new System.TypeLoadException("[OnlineAssetSource] while grabbing the local manifest at " + _cachedManifestPath + ", a type other than AssetBundleManifest was found"));
                                yield break;
                            }
                        }
                    } else {
                        if (onError != null)
                            onError(new System.IO.FileNotFoundException("[OnlineAssetSource] No local or online manifest could be found/reached at " + _cachedManifestPath + " or " + onlinePath));
                        yield break;
                    }
                } else {
                    if (onError != null)
                        onError(new AssetSourceException(this, "[OnlineAssetSource] A force update was called, and no online assets could be reached at " + onlinePath));
                    yield break;
                }

            }
            // Reached once either the online fetch or the saved copy produced a manifest; each
            // failure branch exits before this point.
            if (onManifestLoaded != null)
                onManifestLoaded();
        }

        public override List<string> GetLocallyAvailableBundles() {
            if (manifest == null)
                return new List<string>();

            List<string> localBundles = new List<string>();
            string[] bundleNames = manifest.GetAllAssetBundles();
            for (int i = 0; i < bundleNames.Length; i++) {
                // A bundle counts as local only if the cache holds it under the hash the current
                // manifest gives, so bundles cached for another version are left out.
                if (Caching.IsVersionCached(_pathToBundles + bundleNames[i], manifest.GetAssetBundleHash(bundleNames[i])))
                    localBundles.Add(bundleNames[i]);
            }
            return localBundles;
        }

        public override IEnumerator LoadBundle(string bundleName, System.Action<AssetBundle> onBundlesLoaded, System.Action<System.Exception> onError, System.Action<float> onProgress) {
            // LoadFromCacheOrDownload keys the cache by URL and hash: a cached copy with this hash
            // is used, and otherwise the bundle is downloaded and cached. The manifest must be
            // loaded for the hash lookup.
            using (WWW www = WWW.LoadFromCacheOrDownload(_pathToBundles + bundleName, manifest.GetAssetBundleHash(bundleName))) {
                while (!www.isDone) {
                    if (onProgress != null)
                        onProgress(www.progress);
                    yield return null;
                }

                if (string.IsNullOrEmpty(www.error) == false) {
                    if (onError != null)
                        onError(new System.IO.FileLoadException("OnlineAssetSource] Bundle: " + bundleName + " could not be loaded. Error: " + www.error));
                    yield break;
                }

                // Named like in the local source, so LoadAllAssets can match bundles by name.
                www.assetBundle.name = bundleName;
                if (onBundlesLoaded != null)
                    onBundlesLoaded(www.assetBundle);
            }
        }

        public override IEnumerator DownloadBundle(string bundleName, System.Action<string> onBundlesDownloaded, System.Action<System.Exception> onError, System.Action<float> onProgress) {
            using (WWW www = WWW.LoadFromCacheOrDownload(_pathToBundles + bundleName, manifest.GetAssetBundleHash(bundleName))) {
                while (!www.isDone)
                {
                    if (onProgress != null)
                        onProgress(www.progress);
                    yield return null;
                }

                if (string.IsNullOrEmpty(www.error) == false) {
                    if (onError != null)
                        onError(new System.IO.IOException("OnlineAssetSource] Bundle: " + bundleName + " could not be downloaded. Error: " + www.error));
                    yield break;
                }

                www.assetBundle.name = bundleName;
                // Unloading at once leaves only the cached copy, so a later LoadBundle with the
                // same hash reads from the cache instead of the network.
                www.assetBundle.Unload(false);

                if (onBundlesDownloaded != null)
                    onBundlesDownloaded(bundleName);
            }
        }

        public override IEnumerator GetDownloadSize(string bundleName, System.Action<long> onComplete, System.Action<System.Exception> onError) {

            // Names missing from the manifest go to onError as KeyNotFoundException; onError and
            // onComplete are called without null checks, so both must be supplied.
            if (System.Array.IndexOf(manifest.GetAllAssetBundles(), bundleName) == -1) {
                onError(new System.Collections.Generic.KeyNotFoundException("[OnlineAssetSource] Bundle name: " + bundleName + " not found in manifest"));
                yield break;
            }

            // AssetManager decides whether the bundle is already present; if it is, nothing
            // remains to fetch.
            if (AssetManager.Instance.IsBundleDownloaded(bundleName)) {
                onComplete(0);
                yield break;
            }

            // A HEAD request returns only headers, which is enough to read the size; a request
            // error or a timeout goes to onError.
            using (RALROVOWebRequest request = new RALROVOWebRequest(new RALROVOWebRequestParams(CreateBundleUrl(bundleName), "HEAD", 2, .5f, 5))) {
                yield return request.Send();

                if (request.isError || request.didTimeOut)
                {
                    onError(new RALROVOWebRequestException(request));
                    yield break;
                }

                long results;
                // TryParse leaves results at 0 when the header is missing or not a number, so such
                // a response reports a size of 0.
                long.TryParse(request.GetResponseHeader("Content-Length"), out results);

                onComplete(results);
            }
        }

        /// <summary>
        /// Equals the default of cachedAssetVersion, so comparing against it tells whether a
        /// version was ever stored; an empty override is also mapped to it, so it can never beat
        /// the stored version.
        /// </summary>
        static readonly System.Version VERSION_ZERO = new System.Version("0.0.0");
    }
}
