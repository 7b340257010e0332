/*
 * Loads, downloads and serves Unity asset bundles drawn from a set of asset sources listed in a
 * ScriptableObject. Initialize must run first: it fills the source array, creates the set of
 * downloaded bundle names and the dictionary of loaded bundles, initialises each source and loads
 * the manifests, recording the bundles each source already has locally. Later download and load
 * calls find the first source whose manifest lists a bundle, pass the work to that source as a
 * TaskManager task, and record the result in the shared set or dictionary. Asset lookups ask the
 * AB test manager first, fall back to loaded bundles and apply the AB test JSON diff to what they
 * find. Most failures go to optional error callbacks instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SoltaVex.ThirdParty.TaskManager;
using SoltaVex.Services.ABTests;
using Object = UnityEngine.Object;

namespace SoltaVex.Core
{
    public class AssetManager
    {
        /// <summary>
        /// Created on the first read of Instance and never replaced in this class, so every caller
        /// shares the same sources, set and dictionary.
        /// </summary>
        static AssetManager _instance;
        /// <summary>
        /// Task group names passed to TaskManager, so that the Kill methods can stop every running
        /// task of one kind at once.
        /// </summary>
        const string INIT_POOL_KEY = "AssetManager_Init";
        const string LOAD_POOL_KEY = "AssetManager_Load";
        const string DOWNLOAD_POOL_KEY = "AssetManager_Download";

        /// <summary>
        /// Distinct sources taken from the checklist; null until Initialize runs, and most members
        /// below read it without a null check.
        /// </summary>
        AssetSourceBase[] _assetSources;
        /// <summary>
        /// Names of bundles present locally or downloaded. It is filled from each source's local
        /// list after its manifest loads and from finished downloads; the single-bundle download
        /// path lowercases names before adding them.
        /// </summary>
        HashSet<string> _downloadedBundles;
        /// <summary>
        /// Loaded bundles keyed by the AssetBundle's own name, so lookups only hit when callers use
        /// that same spelling.
        /// </summary>
        Dictionary<string, AssetBundle> _loadedBundles;

        //
        // Required for singleton
        //
        AssetManager() { }

        public static AssetManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AssetManager();
                return _instance;
            }
        }

        //
        // Public Methods
        //
        public bool isReady
        {
            get
            {
                // Before Initialize the array is null and the manager reports not ready; with an
                // empty source list the loop is skipped and it reports ready.
                if (_assetSources != null)
                {
                    for (int i = 0; i < _assetSources.Length; i++)
                    {
                        if (!_assetSources[i].isReady)
                            return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Coroutine that reads BuildConfig from Resources, then the AssetManagerData at the path
        /// it names. Calling it again replaces the set and dictionary, so earlier records are lost
        /// while earlier bundles stay in memory. The override string goes to every source, and the
        /// first source that throws ends the run with only onError called.
        /// </summary>
        public IEnumerator Initialize(Action onComplete, Action<Exception> onError, string assetVersionOverride = "")
        {
            BuildConfig config = Resources.Load<BuildConfig>("BuildConfig");
            AssetManagerData data = Resources.Load<AssetManagerData>(config.AssetManagerDataPath);

            if (data == null)
            {
                if (onError != null)
                    onError(new NullReferenceException("[AssetManager] AssetManagerData file could not be found"));
                yield break;
            }

            // Several generators may map to the same source, so Distinct makes sure each source is
            // initialised and loaded only once.
            _assetSources = data.checklist.Values.Distinct().ToArray();
            _loadedBundles = new Dictionary<string, AssetBundle>();
            _downloadedBundles = new HashSet<string>();

            for (int i = 0; i < _assetSources.Length; i++)
            {
                try
                {
                    _assetSources[i].Initialize(assetVersionOverride);
                }
                catch (Exception e)
                {
                    if (onError != null)
                        onError(e);
                    yield break;
                }
            }

            // Yielding the returned Coroutine makes Initialize finish only after every manifest
            // has loaded, so onComplete runs only after that.
            yield return LoadManifests(onComplete, onError);
        }

        public Coroutine LoadManifests(Action onComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(LoadManifestsCoroutine(onComplete, onError), INIT_POOL_KEY).Start();
        }

        /// <summary>
        /// Runs the sources one after another and skips those already ready. The success callback
        /// reads _assetSources[i], which only names the right source because the loop waits on each
        /// task before it moves i on. The failed flag is checked once the task ends; the first
        /// failure stops the loop, and onComplete is not called.
        /// </summary>
        IEnumerator LoadManifestsCoroutine(Action onComplete, Action<Exception> onError)
        {
            for (int i = 0; i < _assetSources.Length; i++)
            {
                if (!_assetSources[i].isReady)
                {
                    bool failed = false;
                    yield return TaskManager.CreateTask(_assetSources[i].LoadManifest(() =>
                    {
                        // Bundles that a source already holds locally count as downloaded, so
                        // later download passes do not fetch them again.
                        foreach (var bundle in _assetSources[i].GetLocallyAvailableBundles())
                            _downloadedBundles.Add(bundle);
                    }, (error) =>
                    {
                        if (onError != null)
                            onError(error);
                        failed = true;
                    }), INIT_POOL_KEY).Start();
                    if (failed)
                        yield break;
                }
            }
            if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Stops only tasks created with the init key, which covers manifest loading but not the
        /// Initialize coroutine itself.
        /// </summary>
        public void KillInitializationTask()
        {
            TaskManager.StopAllTasksInGroup(INIT_POOL_KEY);
        }

        public void KillDownloadTasks()
        {
            TaskManager.StopAllTasksInGroup(DOWNLOAD_POOL_KEY);
        }

        public void KillLoadTasks()
        {
            // LoadAllAssetBundles starts its outer task with no group, so this stops the single
            // bundle loads inside it but not the outer loop.
            TaskManager.StopAllTasksInGroup(LOAD_POOL_KEY);
        }

        [Obsolete("Use LoadAllAssetBundles")]
        public IEnumerator LoadAllAssets(Action onComplete, Action<Exception> onError)
        {

            yield return LoadAllAssetBundles(onComplete, onError);
        }

        public Coroutine LoadAllAssetBundles(Action onComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(LoadAllAssetBundlesCoroutine(onComplete, onError, null)).Start();
        }

        public Coroutine LoadAllAssetBundles(Action onComplete, Action<Exception> onError, Action<float> onProgress)
        {
            return TaskManager.CreateTask(LoadAllAssetBundlesCoroutine(onComplete, onError, onProgress)).Start();
        }

        /// <summary>
        /// Makes two passes over every manifest. The first counts bundles not yet loaded so
        /// progress has a fixed total; the second loads them one at a time, waiting for each.
        /// Example: with 3 to load, one done and the current bundle at 0.5, progress is 0.5/3 + 1/3
        /// = 0.5. The first error ends the run without onComplete.
        /// </summary>
        public IEnumerator LoadAllAssetBundlesCoroutine(Action onComplete, Action<Exception> onError, Action<float> onProgress)
        {
            int totalToLoad = 0;
            int numLoaded = 0;
            for (int i = 0; i < _assetSources.Length; i++)
            {
                string[] bundles = _assetSources[i].manifest.GetAllAssetBundles();
                foreach (var bundle in bundles)
                {
                    if (!IsBundleLoaded(bundle))
                    {
                        totalToLoad++;
                    }
                }
            }
            for (int i = 0; i < _assetSources.Length; i++)
            {
                string[] bundles = _assetSources[i].manifest.GetAllAssetBundles();
                foreach (var bundle in bundles)
                {
                    if (!IsBundleLoaded(bundle))
                    {
                        bool failed = false;
                        // LoadBundle lowercases the name itself, so the IsBundleLoaded check above
                        // can differ from the one inside it for mixed-case manifest names.
                        yield return LoadBundle(bundle, () =>
                        {
                            numLoaded++;
                        }, (error) =>
                        {
                            if (onError != null)
                                onError(error);
                            failed = true;
                        }, (percent) =>
                        {
                            HandleAllProgress(totalToLoad, numLoaded, percent, onProgress);
                        });
                        if (failed)
                            yield break;
                    }
                }
            }
            if (onComplete != null)
                onComplete();
        }

        public Coroutine DownloadAllAssets(Action onDownloadComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(DownloadAllAssetsCoroutine(onDownloadComplete, onError, null), DOWNLOAD_POOL_KEY).Start();
        }

        public Coroutine DownloadAllAssets(Action onDownloadComplete, Action<Exception> onError, Action<float> onProgress)
        {
            return TaskManager.CreateTask(DownloadAllAssetsCoroutine(onDownloadComplete, onError, onProgress), DOWNLOAD_POOL_KEY).Start();
        }

        /// <summary>
        /// Only OnlineAssetSource entries take part. The total for each source is its manifest
        /// count minus its local count; for example 10 bundles with 4 already local gives 6.
        /// Bundles already in the downloaded set are skipped, the rest download one at a time in
        /// the download group, and the first error stops the run.
        /// </summary>
        public IEnumerator DownloadAllAssetsCoroutine(Action onDownloadComplete, Action<Exception> onError, Action<float> onProgress)
        {
            int totalToDownload = 0;
            int completedDownloads = 0;
            for (int i = 0; i < _assetSources.Length; i++)
            {
                AssetSourceBase source = _assetSources[i];
                if (source is OnlineAssetSource)
                    totalToDownload += source.manifest.GetAllAssetBundles().Length - source.GetLocallyAvailableBundles().Count;
            }

            for (int i = 0; i < _assetSources.Length; i++)
            {
                if (_assetSources[i] is OnlineAssetSource)
                {
                    string[] bundles = _assetSources[i].manifest.GetAllAssetBundles();
                    foreach (var bundle in bundles)
                    {
                        if (!IsBundleDownloaded(bundle))
                        {
                            bool failed = false;
                            // DownloadBundleCoroutine adds each finished bundle to the downloaded
                            // set before the completion callback here counts it.
                            yield return TaskManager.CreateTask(DownloadBundleCoroutine(bundle, () =>
                            {
                                completedDownloads++;
                            }, (error) =>
                            {
                                if (onError != null)
                                    onError(error);
                                failed = true;
                            }, (percent) =>
                            {
                                HandleAllProgress(totalToDownload, completedDownloads, percent, onProgress);
                            }), DOWNLOAD_POOL_KEY).Start();
                            if (failed)
                                yield break;
                        }
                    }
                }
            }

            if (onDownloadComplete != null)
                onDownloadComplete();
        }

        public string[] GetAllDownloadedBundles()
        {
            // Returns a copy, so callers may keep it while downloads go on adding names to the
            // set.
            return _downloadedBundles.ToArray();
        }

        /// <summary>
        /// Lists every online manifest entry not yet in the downloaded set, one source after
        /// another. A name listed by two sources appears twice.
        /// </summary>
        public string[] GetBundlesReqiringDownload()
        {
            List<string> list = new List<string>();

            foreach (var source in _assetSources)
            {
                OnlineAssetSource online = source as OnlineAssetSource;
                if (online != null)
                    list.AddRange(online.manifest.GetAllAssetBundles().Where(x => !_downloadedBundles.Contains(x)));
            }
            return list.ToArray();
        }

        public bool IsBundleDownloaded(string bundleName)
        {
            // Null-safe, so it returns false before Initialize. The set uses the default string
            // comparer, which is case-sensitive.
            return _downloadedBundles != null && _downloadedBundles.Contains(bundleName);
        }

        public bool IsBundleLoaded(string bundleName)
        {
            // Null-safe like IsBundleDownloaded; the match is case-sensitive against the bundle's
            // own name.
            return _loadedBundles != null && _loadedBundles.ContainsKey(bundleName);
        }

        public string[] GetAllAssetNames(string bundleName, Action<Exception> onError)
        {
            if (IsBundleLoaded(bundleName))
            {
                return _loadedBundles[bundleName].GetAllAssetNames();
            }
            else
            {
                if (onError != null)
                    onError(new NullReferenceException("[AssetManager] Attempted to get asset names of a bundle: " + bundleName + " that is not loaded"));
                // Returns an empty array instead of null, so callers may loop over the result even
                // when the bundle is missing.
                return new string[0];
            }
        }

        /// <summary>
        /// An AB test asset takes priority. Otherwise every loaded bundle is searched and the first
        /// match wins; Dictionary gives no set order, so which bundle wins for a name held by two
        /// bundles is not defined. The JSON diff runs on the result from either path, and blank
        /// names or a missing asset go to onError and return null.
        /// </summary>
        public Object GetAsset(string assetName, Action<Exception> onError)
        {
            Object ret = null;
            if (!string.IsNullOrEmpty(assetName))
            {
                ret = ABTestManager.instance.LoadFromABTest<Object>(assetName);

                if (ret == null)
                {
                    if (_loadedBundles != null)
                    {
                        foreach (var bundle in _loadedBundles.Values)
                        {
                            ret = bundle.LoadAsset(assetName);
                            if (ret != null)
                                break;
                        }
                    }
                    else
                    {
                        if (onError != null)
                        {
                            onError(new Exception("[AssetManager] Asset Manager Not Initialized"));
                        }
                        // A null dictionary means Initialize has not run, so this returns at once
                        // without also reporting the not-found error further down.
                        return ret;
                    }
                }

                if (ret != null)
                {
                    ABTestManager.instance.ApplyJSONDiff(ret, assetName);                   
                    return ret;
                }
                else
                {
                    if (onError != null)
                    {
                        onError(new KeyNotFoundException("[AssetManager]" + assetName + " could not be found in any loaded bundles"));
                    }
                }
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
            return ret;

        }

        /// <summary>
        /// Typed form of GetAsset. Here the diff and the not-found report sit inside the fallback
        /// branch, so an asset returned by the AB test comes back without ApplyJSONDiff being run
        /// on it.
        /// </summary>
        public T GetAsset<T>(string assetName, Action<Exception> onError) where T : UnityEngine.Object
        {
            T ret = null;
            if (!string.IsNullOrEmpty(assetName))
            {
                //hack to ensure ABTest asset bundles load asset properly
                ret = ABTestManager.instance.LoadFromABTest<T>(assetName);

                if (ret == null)
                {
                    if (_loadedBundles != null)
                    {
                        foreach (var bundle in _loadedBundles.Values)
                        {
                            // LoadAsset<T> only matches assets of type T, so a bundle holding the
                            // name with another type is passed over and the search goes on.
                            ret = bundle.LoadAsset<T>(assetName);
                            if (ret != null)
                                break;
                        }
                    }
                    else
                    {
                        if (onError != null)
                        {
                            onError(new Exception("[AssetManager] Asset Manager Not Initialized"));
                        }
                        return ret;
                    }

                    if (ret != null)
                    {
                        ABTestManager.instance.ApplyJSONDiff(ret, assetName);
                        return ret;
                    }

                    else
                    {
                        if (onError != null)
                        {
                            onError(new KeyNotFoundException("[AssetManager]" + assetName + " could not be found in any loaded bundles"));
                        }
                    }
                }
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
            return ret;
        }

        public Coroutine GetAssetAsync<T>(string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {

            return TaskManager.CreateTask(GetAssetAsyncCoroutine<T>(assetName, onComplete, onError)).Start();
        }

        /// <summary>
        /// Waits for the AB test lookup, then picks the first loaded bundle whose Contains reports
        /// the name and loads from it asynchronously. The result is cast with "as T", so an asset
        /// of another type ends up null and is reported as not found. _loadedBundles is read
        /// without a null check, so this must run after Initialize.
        /// </summary>
        public IEnumerator GetAssetAsyncCoroutine<T>(string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            if (!string.IsNullOrEmpty(assetName))
            {
                T results = null;

                yield return ABTestManager.instance.LoadFromABTestAsync<T>(assetName,                    
                    (T abAsset) => {
                        results = abAsset;
                    });

				if (results == null)
				{

	                AssetBundleRequest req = null;
	                // Stops at the first bundle that contains the name, even if the asset in it is
	                // not of type T, so a later bundle holding the right type is never tried.
	                foreach (var bundle in _loadedBundles.Values)
	                {
	                    if (bundle.Contains(assetName))
	                    {
	                        req = bundle.LoadAssetAsync<T>(assetName);
	                        break;
	                    }
	                }
	                if (req != null)
	                {
	                    yield return req;

	                    if (req.asset != null)
	                    {
	                        results = req.asset as T;
	                    }
	                }
	            }
	            

                if (results != null)
                {
                    // Unlike the typed synchronous GetAsset, this path applies the JSON diff to an
                    // AB test result as well as to a bundle result.
                    ABTestManager.instance.ApplyJSONDiff(results, assetName);
                    if (onComplete != null)
                    {
                        onComplete(results);
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(new KeyNotFoundException("[AssetManager]" + assetName + "could not be found in any loaded bundles"));
                    }
                }
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
        }

        /// <summary>
        /// Looks in one named bundle only. The diff runs only on the bundle result, so an AB test
        /// asset comes back unchanged. The bundle name is used as given, while LoadBundle stores
        /// bundles under their own names, so a mismatch in case reads as not loaded.
        /// </summary>
        public Object GetAssetFromBundle(string bundleName, string assetName, Action<Exception> onError)
        {
            Object ret = null;
            if (!string.IsNullOrEmpty(assetName))
            {
                ret = ABTestManager.instance.LoadFromABTest<Object>(assetName);

                if (ret == null)
                {
                    if (!IsBundleLoaded(bundleName))
                    {
                        if (onError != null)
                            onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                        // Returns at once so that the bundle lookup and its not-found report below
                        // are skipped.
                        return null;
                    }

                    ret = _loadedBundles[bundleName].LoadAsset(assetName);

                    if (ret != null)
                    {
                        ABTestManager.instance.ApplyJSONDiff(ret, assetName);
                    }
                    else
                    {
                        if (onError != null)
                            onError(new KeyNotFoundException("[AssetManager] Bundle " + bundleName + " could not find: " + assetName));
                    }

                }

                
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
            return ret;
        }

        /// <summary>
        /// Typed form of GetAssetFromBundle with the same order: AB test first, then the named
        /// bundle, with the diff applied only to the bundle result.
        /// </summary>
        public T GetAssetFromBundle<T>(string bundleName, string assetName, Action<Exception> onError) where T : Object
        {

            T ret = null;
            if (!string.IsNullOrEmpty(assetName))
            {
                //hack to ensure ABTest asset bundles load asset properly
                ret = ABTestManager.instance.LoadFromABTest<T>(assetName);

                if (ret == null)
                {
                    if (!IsBundleLoaded(bundleName))
                    {
                        if (onError != null)
                            onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                        return null;
                    }
                    ret = _loadedBundles[bundleName].LoadAsset<T>(assetName);

                    if (ret != null)
                    {
                        ABTestManager.instance.ApplyJSONDiff(ret, assetName);
                    }
                    else
                    {
                        if (onError != null)
                            onError(new KeyNotFoundException("[AssetManager] Bundle " + bundleName + " could not find: " + assetName));
                    }

                }

                
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
            return ret;
        }

        public Coroutine GetAssetFromBundleAsync<T>(string bundleName, string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            return TaskManager.CreateTask(this.GetAssetFromBundleAsyncCoroutine<T>(bundleName, assetName, onComplete, onError)).Start();
        }

        /// <summary>
        /// Uses the AB test manager's coroutine variant and waits on it; if that gives nothing, the
        /// named bundle must be loaded or the call ends with a not-loaded error. Any result, from
        /// the AB test or the bundle, gets the diff. A bundle result that is not of type T arrives
        /// null from the cast and is reported as a TypeLoadException.
        /// </summary>
        public IEnumerator GetAssetFromBundleAsyncCoroutine<T>(string bundleName, string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            if (!string.IsNullOrEmpty(assetName))
            {
                T results = null;
                yield return ABTestManager.instance.LoadFromABTestAsyncCoroutine<T>(assetName,                    
                    (T abAsset) => {
                        results = abAsset;
                    });
                if (results == null)
                {
	                if (IsBundleLoaded(bundleName))
	                {
	                    AssetBundleRequest req = _loadedBundles[bundleName].LoadAssetAsync<T>(assetName);

	                    if (req != null)
	                    {
	                        yield return req;
	                        // The cast turns an asset of another type into null, which the check
	                        // below reports as a type mismatch.
	                        results = req.asset as T;
	                    }
	                    else
	                    {
	                        if (onError != null)
	                        {
	                            onError(new NullReferenceException("[AssetManager] Bundle " + bundleName + " could not find: " + assetName));
	                        }
	                        yield break;
	                    }
	                }
	                else
	                {
	                    if (onError != null)
	                    {
	                        onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
	                    }
	                    yield break;
	                }
	            }
                if (results != null)
                { 
                    ABTestManager.instance.ApplyJSONDiff(results, assetName);
                    if (onComplete != null)
                    {
                        onComplete(results);
                    }
                }

                else
                {
                    if (onError != null)
                    {
                        onError(new TypeLoadException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made but no asset of the same type " + typeof(T).Name + " was found"));
                    }
                    yield break;
                }
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
                }
            }
        }

        /// <summary>
        /// Does not ask the AB test manager and applies no diff. Returns null if the bundle is not
        /// loaded, otherwise whatever LoadAssetWithSubAssets gives for the name.
        /// </summary>
        public T[] GetAssetWithSubAssetsFromBundle<T>(string bundleName, string assetName, Action<Exception> onError) where T : UnityEngine.Object
        {

            if (!IsBundleLoaded(bundleName))
            {
                if (onError != null)
                    onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                return null;
            }
            return _loadedBundles[bundleName].LoadAssetWithSubAssets<T>(assetName);
        }

        public Coroutine DownloadBundleFromURL(string url, Action<AssetBundle> onDownloadFinished, Action<Exception> onError)
        {
            return TaskManager.CreateTask(DownloadBundleFromURLCoroutine(url, onDownloadFinished, onError, null)).Start();
        }

        public Coroutine DownloadBundleFromURL(string url, Action<AssetBundle> onDownloadFinished, Action<Exception> onError, Action<float> onProgress)
        {
            return TaskManager.CreateTask(DownloadBundleFromURLCoroutine(url, onDownloadFinished, onError, onProgress)).Start();
        }

        /// <summary>
        /// Polls the request once a frame and passes its progress, 0 to 1, to onProgress. The
        /// bundle is handed to the caller only and is not added to the downloaded set or the loaded
        /// dictionary. The using block disposes the request after the callback returns.
        /// </summary>
        public IEnumerator DownloadBundleFromURLCoroutine(string url, Action<AssetBundle> onDownloadFinished, Action<Exception> onError, Action<float> onProgress)
        {
            using (WWW www = new WWW(url))
            {
                while (!www.isDone)
                {
                    if (onProgress != null)
                        onProgress(www.progress);
                    yield return null;
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    if (onError != null)
                        onError(new System.Net.WebException("OnlineAssetSource] Error: " + www.error + " at URL: " + url));
                }
                else
                {
                    onDownloadFinished(www.assetBundle);
                }
            }
        }

        public Coroutine GetBundleDownloadSize(string bundleName, Action<long> onComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(GetBundleDownloadSizeCoroutine(bundleName, onComplete, onError)).Start();
        }

        IEnumerator GetBundleDownloadSizeCoroutine(string bundleName, Action<long> onComplete, Action<Exception> onError)
        {
            // Manifest names are matched exactly, so the lowercase form here only finds bundles
            // that manifests list in lowercase.
            bundleName = bundleName.ToLower();
            AssetSourceBase source = Array.Find(_assetSources, (AssetSourceBase assetSource) =>
            {
                return Array.IndexOf(assetSource.manifest.GetAllAssetBundles(), bundleName) > -1;
            });
            if (source != null)
            {
                // The first source whose manifest lists the bundle answers the size query; sources
                // later in the array are not asked.
                yield return TaskManager.CreateTask(source.GetDownloadSize(bundleName, onComplete, onError)).Start();
            }
            else
            {
                if (onError != null)
                    onError(new KeyNotFoundException("[AssetManager] Bundle name: " + bundleName + " not found in any sources"));
            }
        }

        /// <summary>
        /// Each bundle the handler reports as finished goes into the downloaded set under the name
        /// it passes, with no lowercasing, so IsBundleDownloaded sees it.
        /// </summary>
        public AssetManagerDownloads CreateDownloadHandler(string[] bundleNames)
        {
            return new AssetManagerDownloads(bundleNames
                , (bundle) =>
            {
                _downloadedBundles.Add(bundle);
            });
        }

        public Coroutine DownloadBundle(string bundleName, Action onDownloadFinished, Action<Exception> onError)
        {
            return DownloadBundle(bundleName, onDownloadFinished, onError, null);
        }

        public Coroutine DownloadBundle(string bundleName, Action onDownloadFinished, Action<Exception> onError, Action<float> onProgressUpdate)
        {
            return TaskManager.CreateTask(DownloadBundleCoroutine(bundleName, onDownloadFinished, onError, onProgressUpdate), DOWNLOAD_POOL_KEY).Start();
        }

        /// <summary>
        /// Lowercases the name and ends at once with success if it is already recorded. Otherwise
        /// it finds the first source whose manifest lists the bundle and runs that source's
        /// download in the download group. The name the source reports as finished goes into the
        /// set before the caller's callback, so the callback already sees the bundle as downloaded.
        /// </summary>
        IEnumerator DownloadBundleCoroutine(string bundleName, Action onDownloadFinished, Action<Exception> onError, Action<float> onProgressUpdate)
        {
            bundleName = bundleName.ToLower();
            if (IsBundleDownloaded(bundleName))
            {
                if (onDownloadFinished != null)
                    onDownloadFinished();
                yield break;
            }

            AssetSourceBase source = Array.Find(_assetSources, (AssetSourceBase assetSource) =>
            {
                return Array.IndexOf(assetSource.manifest.GetAllAssetBundles(), bundleName) > -1;
            });
            if (source == null)
            {
                if (onError != null)
                    onError(new KeyNotFoundException("[AssetManager] Bundle name: " + bundleName + " not found in any sources"));
                yield break;
            }

            Action<string> finished = (string bundle) =>
            {
                _downloadedBundles.Add(bundle);
                if (onDownloadFinished != null)
                    onDownloadFinished();
            };

            yield return TaskManager.CreateTask(source.DownloadBundle(bundleName, finished, onError, onProgressUpdate), DOWNLOAD_POOL_KEY).Start();
        }

        public Coroutine LoadAllDownloadedBundles(Action onComplete, Action<Exception> onError)
        {
            return LoadAllDownloadedBundles(onComplete, onError, null);
        }

        public Coroutine LoadAllDownloadedBundles(Action onComplete, Action<Exception> onError, Action<float> onProgress)
        {
            return TaskManager.CreateTask(LoadAllDownloadedBundlesCoroutine(onComplete, onError, onProgress), LOAD_POOL_KEY).Start();
        }

        /// <summary>
        /// Loads every downloaded bundle not yet loaded, one at a time in the load group, and stops
        /// at the first error. The total is the downloaded count minus the loaded count; for
        /// example 5 downloaded and 2 loaded gives 3.
        /// </summary>
        IEnumerator LoadAllDownloadedBundlesCoroutine(Action onComplete, Action<Exception> onError, Action<float> onProgress)
        {
            int totalToLoad = _downloadedBundles.Count - _loadedBundles.Count;
            int numLoaded = 0;
            // ToArray takes a snapshot, because downloads finishing during the yields below add to
            // the set, and changing a HashSet while enumerating it throws.
            foreach (var bundle in _downloadedBundles.ToArray())
            {
                if (!IsBundleLoaded(bundle))
                {
                    bool failed = false;
                    yield return LoadBundle(bundle, () =>
                    {
                        numLoaded++;
                    }, (error) =>
                    {
                        if (onError != null)
                            onError(error);
                        failed = true;
                    }, (percent) =>
                    {
                        HandleAllProgress(totalToLoad, numLoaded, percent, onProgress);
                    });
                    if (failed)
                        yield break;
                }
            }
            if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Total fraction of work done: finished files plus the current file's fraction, over the
        /// total. The parameters are floats so the division is not integer. Example: total 4,
        /// completed 1, current 0.5 gives 0.125 + 0.25 = 0.375.
        /// </summary>
        void HandleAllProgress(float totalFiles, float completedFiles, float currentFile, Action<float> handler)
        {
            if (handler != null)
                handler(currentFile / totalFiles + completedFiles / totalFiles);
        }

        public Coroutine LoadBundle(string bundleName, Action onLoadFinished, Action<Exception> onError)
        {
            return LoadBundle(bundleName, onLoadFinished, onError, null);
        }
        public Coroutine LoadBundle(string bundleName, Action onLoadFinished, Action<Exception> onError, Action<float> onProgress)
        {
            return TaskManager.CreateTask(LoadBundleCoroutine(bundleName, onLoadFinished, onError, onProgress), LOAD_POOL_KEY).Start();
        }

        /// <summary>
        /// Lowercases the name, returns success at once if it is already loaded, otherwise finds
        /// the first source whose manifest lists it and runs that source's load in the load group.
        /// The finished bundle is stored under its own name before onLoadFinished runs.
        /// </summary>
        IEnumerator LoadBundleCoroutine(string bundleName, Action onLoadFinished, Action<Exception> onError, Action<float> onProgress)
        {
            bundleName = bundleName.ToLower();
            if (IsBundleLoaded(bundleName))
            {
                if (onLoadFinished != null)
                    onLoadFinished();
                yield break;
            }

            AssetSourceBase source = Array.Find(_assetSources, (AssetSourceBase assetSource) =>
            {
                return Array.IndexOf(assetSource.manifest.GetAllAssetBundles(), bundleName) > -1;
            });
            if (source == null)
            {
                if (onError != null)
                    onError(new KeyNotFoundException("[AssetManager] Bundle name: " + bundleName + " not found in any sources"));
                yield break;
            }

            Action<AssetBundle> finished = (AssetBundle bundle) =>
            {
                // Dictionary.Add throws if the key is already there, so the IsBundleLoaded check
                // above must stay ahead of this step.
                _loadedBundles.Add(bundle.name, bundle);
                if (onLoadFinished != null)
                    onLoadFinished();
            };

            yield return TaskManager.CreateTask(source.LoadBundle(bundleName, finished, onError, onProgress), LOAD_POOL_KEY).Start();
        }

        /// <summary>
        /// Unloads and forgets a loaded bundle so that it can be loaded again; the downloaded set
        /// is left unchanged. When removeReferences is true, Unity also destroys objects already
        /// loaded from the bundle. An unknown name does nothing.
        /// </summary>
        public void UnloadBundleAssets(string bundleName, bool removeReferences = true)
        {
            bundleName = bundleName.ToLower();
            if (_loadedBundles.ContainsKey(bundleName))
            {
                _loadedBundles[bundleName].Unload(removeReferences);
                _loadedBundles.Remove(bundleName);
            }
        }

        /// <summary>
        /// Returns the version of the first online source with the given name, or an empty string
        /// if there is none.
        /// </summary>
        public string GetOnlineAssetVersion(string sourceName)
        {
            AssetSourceBase asset = Array.Find(_assetSources, (AssetSourceBase match) =>
            {
                return match is OnlineAssetSource && match.name == sourceName;
            });
            if (asset != null)
                return (asset as OnlineAssetSource).version;
            return String.Empty;
        }

        /// <summary>
        /// Replaces each shared material's shader with the one Shader.Find returns for the same
        /// name, so that materials use the shader from the running build. Shared materials are
        /// changed in place, so every renderer using them is affected.
        /// </summary>
        public void LinkShaders(GameObject gameObject)
        {
            // Include inactive children so that disabled objects are found too.
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Material[] materials = renderers[i].sharedMaterials;
                for (int j = 0; j < materials.Length; j++)
                {
                    materials[j].shader = Shader.Find(materials[j].shader.name);
                }
            }
        }

        public void LinkImageShaders(GameObject gameObject)
        {
            // Called without the includeInactive flag, so images on inactive children are skipped,
            // unlike the renderer and text versions.
            var uiImages = gameObject.GetComponentsInChildren<UnityEngine.UI.Image>();
            for (int i = 0; i < uiImages.Length; i++)
            {
                uiImages[i].material.shader = Shader.Find(uiImages[i].material.shader.name);
            }
        }

        public void LinkTextShaders(GameObject gameObject)
        {
            // Edits each text's shared font material, so other texts that use the same material
            // get the new shader too.
            TMPro.TextMeshProUGUI[] texts = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
            foreach (TMPro.TextMeshProUGUI text in texts)
            {
                text.fontSharedMaterial.shader = Shader.Find(text.fontSharedMaterial.shader.name);
            }
        }
    }
}
