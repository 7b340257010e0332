/*
 * Keeps a local cache of asset bundles for A/B tests, checks it against a remote server and
 * downloads what is missing or stale, then serves assets from the loaded bundles. Both
 * initializers first call InitBasics, which resets the bundle lists and makes sure the folder and
 * meta file exist. InitializeRemote compares local manifest hashes with remote ones and records
 * each test to fetch in _requiredDownloads. After that, GetBytesToDownload sizes those fetches
 * with HEAD requests and DoDownloads loads and saves them. The meta file holds one line per kept
 * test, and both the load-from-disk path and the cleanup code read it.
 */
namespace SoltaVex.Services.ABTests
{
    using SoltaVex.Core;
    using SoltaVex.Services.Debugging;
    using SoltaVex.ThirdParty.TaskManager;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;

    public class ABTestManager : IMultiFileDownloadHandler
    {
        #region Vars

        /// <summary>
        /// Tells a caller how an asset is overridden: FILE when a bundle holds an asset with the
        /// same lower-case file name, JSON when a bundle holds that name plus DELTA_EXTENSION,
        /// INVALID when neither exists.
        /// </summary>
        public enum DiffType
        {
            INVALID,
            FILE,
            JSON
        }

        /// <summary>
        /// Retry count, retry delay and timeout are passed into every web request this class
        /// builds, including the HEAD, manifest and bundle requests.
        /// </summary>
        public int requestRetries = 2;
        public float requestTimeout = 10f;
        public float requestRetryDelay = 1f;

        /// <summary>
        /// Maps each test to fetch to its byte size, where 0 means the size is still unknown.
        /// VerifyLocalContents adds entries with 0, HandleContentLengthResponse fills in the size,
        /// and DoDownloadsCoroutine removes an entry once its bundle has loaded.
        /// </summary>
        private Dictionary<ABTestArgs, long> _requiredDownloads = new Dictionary<ABTestArgs, long>();
        /// <summary>
        /// Becomes true once every entry in _requiredDownloads has a nonzero size and
        /// _totalRequiredDownload has been summed. After that, GetContentLengths does not request
        /// or sum again.
        /// </summary>
        private bool _gotHeaders = false;
        /// <summary>
        /// Bytes received so far for the bundle in flight, kept apart from _downloadedBytes so
        /// progress can include a transfer that has not finished.
        /// </summary>
        private long _currentDownloadsBytes;
        private long _downloadedBytes;
        private long _totalRequiredDownload;

        private static ABTestManager _instance;

        public static string LOCAL_ABTEST_DIR { get { return Application.persistentDataPath + "/ABTESTS"; } }
        public static string META_FILE { get { return LOCAL_ABTEST_DIR + "/ABTests.meta"; } }
        public const string DELTA_EXTENSION = ".diff";
        public const string MANIFEST_EXTENSION = ".manifest";
        private bool _initialized;
        private List<AssetBundle> _abTests;
        private Dictionary<string, HashSet<string>> _allAssetNames;
        private bool _isDownloading;
        private const string MANIFEST_HASH_PREFIX = "Hash: ";
        #endregion

        #region Constuctors

        /// <summary>
        /// Private so that the lazy instance property is the only way to get an object.
        /// </summary>
        private ABTestManager()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Stays 0 until GetContentLengths has summed every size; after that it is the same total
        /// that was reported to onSizeReceived.
        /// </summary>
        public long cachedBytesToDownload
        {
            get
            {
                return _totalRequiredDownload;
            }
        }

        #endregion

        #region Public Methods

        public Coroutine GetBytesToDownload(Action<long> onSizeReceived, Action<Exception> onError)
        {
            return TaskManager.CreateTask(GetContentLengths(onSizeReceived, onError)).Start();
        }

        /// <summary>
        /// Sends HEAD requests only while sizes are still unknown. It reuses one request and
        /// changes only its URL, and it walks a snapshot array of zero-size keys because the
        /// response handler writes into the dictionary during the walk. If any response fails, it
        /// stops right away and does not call onSizeReceived, and sizes already stored are kept for
        /// the next call.
        /// </summary>
        private IEnumerator GetContentLengths(Action<long> onSizeReceived, Action<Exception> onError)
        {
            if (_gotHeaders == false && _requiredDownloads.Keys.Count > 0 && _requiredDownloads.ContainsValue(0L))
            {
                bool success = true;
                using (var headerRequest = new RALROVOWebRequest(
                    new RALROVOWebRequestParams(string.Empty, UnityWebRequest.kHttpVerbHEAD, requestRetries, requestRetryDelay, requestTimeout)))
                {
                    foreach (var args in _requiredDownloads.Keys.Where(key => (_requiredDownloads[key] == 0L)).ToArray())
                    {
                        headerRequest.url = args._url;
                        yield return headerRequest.Send(
                            (request) => { success = HandleContentLengthResponse(request, args, onError); },
                            () => { return new DownloadHandlerBuffer(); });
                        if (success == false)
                        {
                            yield break;
                        }
                    }
                }

                // Sums only when no size is still 0, so the total is final. For example, sizes of
                // 1200 and 800 bytes give 2000, and _gotHeaders blocks a second sum from doubling
                // it.
                if (_requiredDownloads.ContainsValue(0L) == false)
                {
                    _gotHeaders = true;
                    foreach (var key in _requiredDownloads.Keys)
                    {
                        _totalRequiredDownload += _requiredDownloads[key];
                    }
                }
            }

            if (_gotHeaders)
            {
                onSizeReceived(_totalRequiredDownload);
            }
            else
            {
                // Reports 0 when there is nothing to download or some sizes are still unknown,
                // such as when a header failed to parse.
                onSizeReceived(0L);
            }
        }

        /// <summary>
        /// Returns false and reports through onError on a network error, a timeout or a missing
        /// Content-Length. If TryParse fails, the stored size stays 0, so GetContentLengths will
        /// not finish its total.
        /// </summary>
        private bool HandleContentLengthResponse(RALROVOWebRequest request, ABTestArgs args, Action<Exception> onError)
        {
            if (request.isError || request.didTimeOut)
            {
                onError(new RALROVOWebRequestException(request));
                return false;
            }

            string contentLengthHeader = request.GetResponseHeader("Content-Length");
            if (string.IsNullOrEmpty(contentLengthHeader))
            {
                onError(new RALROVOWebRequestException(request, "[ABTestManager] No Content-Length header could be found"));
                return false;
            }
            else
            {
                long contentLength = 0L;
                long.TryParse(contentLengthHeader, out contentLength);

                _requiredDownloads[args] = contentLength;
                return true;
            }
        }


        #endregion
        #region Accossors

        /// <summary>
        /// Combined progress: finished bundles plus the current transfer. For example, with a
        /// 300-byte bundle done and 200 of a 500-byte bundle received, this returns 500.
        /// </summary>
        public long GetDownloadedBytes()
        {
            return _downloadedBytes + _currentDownloadsBytes;
        }


        /// <summary>
        /// Created on first access and shared from then on.
        /// </summary>
        public static ABTestManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ABTestManager();
                }

                return _instance;
            }
        }

        public bool initialized
        {
            get { return _initialized; }
        }

        public bool isDownloading
        {
            get
            {
                return _isDownloading;
            }
        }


        #endregion

        #region Initializers

        public Coroutine InitializeLocal(Action onComplete)
        {
            return TaskManager.CreateTask(InitializeLocalCoroutine(onComplete)).Start();
        }

        /// <summary>
        /// Loads bundles from disk with no network, using only the tests listed in the meta file.
        /// Distinct drops duplicate lines, provided ABTestArgs equality matches them.
        /// </summary>
        public IEnumerator InitializeLocalCoroutine(System.Action onComplete)
        {
            DirectoryInfo localABTests = InitBasics();
            List<FileInfo> toDelete = new List<FileInfo>();
            IEnumerable<ABTestArgs> allTestArgs = File.ReadAllLines(META_FILE).Select(ABTestArgs.Deserialized).Distinct();

            foreach (ABTestArgs args in allTestArgs)
            {
                // The bundle file is named after the URL's file name with no extension, so the
                // meta entry and the file on disk have to agree on that name.
                string local = LOCAL_ABTEST_DIR + "/" + Path.GetFileNameWithoutExtension(args._url);
                // An expired test, whose timeout is at or before now in Unix seconds, is not
                // loaded. Its manifest is queued so DeleteLocalTests can remove the manifest, its
                // bundle and its meta line.
                if (args._timeout <= TimeUtils.GetUnixTimeStampInSeconds())
                {
                    toDelete.Add(new FileInfo(local + MANIFEST_EXTENSION));
                }
                else
                {
                    Services.Debugging.Debug.Log("[ABTESTNG] Loading Local: " + local);
                    // Each bundle is fully loaded before the next one starts, so AddBundle never
                    // runs two at once.
                    yield return LoadLocalAB(local);
                }
            }

            DeleteLocalTests(toDelete);
            _initialized = true;
            if (onComplete != null)
            {
                onComplete.Invoke();
            }


        }

        public Coroutine InitializeRemote(ABTestArgs[] tests, Action onComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(InitializeRemoteCoroutine(tests, onComplete, onError)).Start();
        }

        /// <summary>
        /// If verification reports an error, this returns without setting _initialized or calling
        /// onComplete. If there is no connection, onError is called but the manager still counts as
        /// initialized with an empty bundle set and onComplete runs.
        /// </summary>
        public IEnumerator InitializeRemoteCoroutine(ABTestArgs[] tests, Action onComplete, Action<Exception> onError)
        {
            DirectoryInfo localABDir = InitBasics();
            if (ConnectionTester.isConnected)
            {
                bool failed = false;
                yield return TaskManager.CreateTask(VerifyLocalContents(tests, localABDir, (err) => { onError(err); failed = true; })).Start();
                if (failed)
                {
                    yield break;
                }

            }
            else
            {
                if (onError != null)
                {
                    onError(new System.Net.WebException("Connection not found"));
                }

            }

            _initialized = true;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Must run before AddBundle or any lookup, because it creates the lists those methods use.
        /// Calling it again discards bundles that were already registered.
        /// </summary>
        private DirectoryInfo InitBasics()
        {
            _abTests = new List<AssetBundle>();
            _allAssetNames = new Dictionary<string, HashSet<string>>();
            DirectoryInfo localABDir = new DirectoryInfo(LOCAL_ABTEST_DIR);
            if (localABDir.Exists == false)
            {
                localABDir.Create();
            }
            if (File.Exists(META_FILE) == false)
            {
                // Creates an empty meta file and closes the handle right away, so that later reads
                // and appends do not fail on a missing file.
                using(File.Create(META_FILE)){}
            }
            return localABDir;
        }

        /// <summary>
        /// Only URLs with no extension are checked, which keeps Path.GetFileName and
        /// GetFileNameWithoutExtension equal for the save and load paths. A local test is kept only
        /// when both manifest hashes match the remote manifest. Any local manifest still in
        /// localManifests at the end is deleted with its bundle; that covers expired, stale and
        /// unlisted tests.
        /// </summary>
        private IEnumerator VerifyLocalContents(ABTestArgs[] allTests, DirectoryInfo rootDirectory, System.Action<Exception> onError)
        {
            allTests = allTests.Where(arg => Path.HasExtension(arg._url) == false).ToArray();
            List<FileInfo> localManifests = rootDirectory.GetFiles().Where(file => file.Extension == MANIFEST_EXTENSION).ToList();

            foreach (var testArgs in allTests)
            {
                FileInfo local = localManifests.FirstOrDefault(file => Path.GetFileNameWithoutExtension(file.Name) == Path.GetFileNameWithoutExtension(testArgs._url));


                if (testArgs._timeout <= TimeUtils.GetUnixTimeStampInSeconds())
                {
                    // An expired test is skipped before its manifest is removed from
                    // localManifests, so its local files are deleted at the end.
                    DeleteMetaEntry(testArgs);
                    continue;
                }

                if (local != null && local.Exists)
                {
                    RALROVOWebRequest ralrovoRequest = new RALROVOWebRequest(new RALROVOWebRequestParams(testArgs._url + MANIFEST_EXTENSION, UnityWebRequest.kHttpVerbGET, requestRetries, requestRetryDelay, requestTimeout));
                    yield return ralrovoRequest.Send(null, () => { return new DownloadHandlerBuffer(); });

                    if (ralrovoRequest.isError || ralrovoRequest.didTimeOut)
                    {
                        if (onError != null)
                        {
                            onError(new RALROVOWebRequestException(ralrovoRequest, "[ABTestManager] Failed to retrieve remote manifest file"));
                        }

                        // If the remote manifest cannot be fetched, the whole check stops here, so
                        // no local files are deleted and later tests are not checked.
                        yield break;
                    }

                    string onlineManifest = ralrovoRequest.downloadHandler.text;

                    string localFileHash = string.Empty;
                    string localTypeHash = string.Empty;
                    using (StreamReader reader = local.OpenText())
                    {
                        GetManifestFileHashes(reader, out localFileHash, out localTypeHash);
                    }

                    string onlineFileHash = GetAssetFileHash(onlineManifest);
                    string onlineTypeHash = GetTypeTreeHash(onlineManifest);

                    // Both the asset file hash and the type tree hash have to match; if either
                    // differs, the cached bundle is treated as stale.
                    if (onlineFileHash == localFileHash && onlineTypeHash == localTypeHash)
                    {
                        yield return LoadLocalAB(local.DirectoryName + "/" + Path.GetFileNameWithoutExtension(local.FullName));
                        // Replaces any existing meta line for this URL with the current arguments,
                        // so the meta file keeps one line per test.
                        string existing = GetRawFromMeta(testArgs._url);
                        if (string.IsNullOrEmpty(existing) == false)
                        {
                            DeleteMetaEntry(ABTestArgs.Deserialized(existing));
                        }

                        WriteToMeta(testArgs);
                        // Taking the manifest out of the list protects it from the cleanup at the
                        // end.
                        localManifests.Remove(local);
                    }
                    else
                    {
                        // A stale or missing bundle is marked with size 0, which both queues it
                        // for DoDownloads and makes GetContentLengths query its size.
                        _requiredDownloads[testArgs] = 0L;
                    }
                }
                else
                {
                    _requiredDownloads[testArgs] = 0L;
                }
            }
            DeleteLocalTests(localManifests);
        }

        private Coroutine LoadLocalAB(string path)
        {
            return TaskManager.CreateTask(LoadLocalABCoroutine(path)).Start();
        }

        private IEnumerator LoadLocalABCoroutine(string path)
        {
            AssetBundleCreateRequest create = AssetBundle.LoadFromFileAsync(path);
            yield return create;

            // A file that fails to load as a bundle is skipped without reporting an error.
            if (create.isDone && create.assetBundle != null)
            {
                AddBundle(create.assetBundle);
            }
        }


        /// <summary>
        /// Takes the 32 characters after the first "Hash: " in the manifest. In a Unity manifest
        /// that is the asset file hash, which comes before the type tree hash.
        /// </summary>
        private string GetAssetFileHash(string manifestText)
        {
            return manifestText.Substring(
                manifestText.IndexOf(MANIFEST_HASH_PREFIX) + MANIFEST_HASH_PREFIX.Length,
                32);
        }

        /// <summary>
        /// Takes the 32 characters after the last "Hash: ", which is the type tree hash.
        /// </summary>
        private string GetTypeTreeHash(string manifestText)
        {
            return manifestText.Substring(
                manifestText.LastIndexOf(MANIFEST_HASH_PREFIX) + MANIFEST_HASH_PREFIX.Length,
                32);
        }

        /// <summary>
        /// Line-by-line version of the two methods above, for a manifest on disk. Leading tabs and
        /// spaces are trimmed so indented hash lines match. The first hash line fills fileHash and
        /// the second fills typeHash and ends the read. If only one is found, typeHash stays empty
        /// and cannot match the online value.
        /// </summary>
        private void GetManifestFileHashes(StreamReader reader, out string fileHash, out string typeHash)
        {
            fileHash = string.Empty;
            typeHash = string.Empty;

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.TrimStart(new char[] { '\t', ' ' });
                if (line.StartsWith(MANIFEST_HASH_PREFIX))
                {
                    if (string.IsNullOrEmpty(fileHash))
                    {
                        fileHash = line.Substring(MANIFEST_HASH_PREFIX.Length, 32);
                    }
                    else
                    {
                        typeHash = line.Substring(MANIFEST_HASH_PREFIX.Length, 32);
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(typeHash))
            {
                Services.Debugging.Debug.LogWarning("[ABTestManager] Some hashes were not found in GetManifestFileHashes");
            }
        }

        private void DeleteLocalTests(List<FileInfo> manifestFiles)
        {

            if (manifestFiles != null && manifestFiles.Count > 0)
            {
                // Meta lines are removed by manifest name with no extension, which matches lines
                // whose URL ends in that name just before the "||" separator.
                DeleteMetaEntry(manifestFiles.Select(x => Path.GetFileNameWithoutExtension(x.Name)).ToList());

                foreach (FileInfo file in manifestFiles)
                {
                    Services.Debugging.Debug.Log("[ABTESTNG] Deleting manifest: " + file.Name);
                    // The bundle sits beside its manifest with the same path minus ".manifest".
                    FileInfo assetBundle = new FileInfo(file.FullName.Replace(MANIFEST_EXTENSION, string.Empty));
                    if (file != null && file.Exists)
                    {
                        Services.Debugging.Debug.Log("[ABTESTNG] Deleted manifest");
                        file.Delete();
                    }

                    if (assetBundle != null && assetBundle.Exists)
                    {
                        Services.Debugging.Debug.Log("[ABTESTNG] Deleted file");
                        assetBundle.Delete();
                    }
                }
            }
        }

        #endregion

        #region Downloaders
        public Coroutine DoDownloads(Action<Exception> onError)
        {
            return TaskManager.CreateTask(DoDownloadsCoroutine(onError)).Start();
        }

        /// <summary>
        /// Downloads each queued bundle and then its manifest with one reused request. It loads the
        /// bytes into memory as a bundle, and only then saves both to disk and appends to the meta
        /// file. The first failure reports once, clears _isDownloading and stops, and any bundles
        /// still not loaded stay in _requiredDownloads.
        /// </summary>
        private IEnumerator DoDownloadsCoroutine(Action<Exception> onError)
        {
            _isDownloading = true;

            using (RALROVOWebRequest request = new RALROVOWebRequest(new RALROVOWebRequestParams(string.Empty, UnityWebRequest.kHttpVerbGET, requestRetries, requestRetryDelay, requestTimeout)))
            {
                byte[] bytes = null;
                string manifest = string.Empty;
                ABTestArgs[] downloads = _requiredDownloads.Keys.ToArray();

                foreach (ABTestArgs download in downloads)
                {
                    request.url = download._url;
                    // This call is not yielded, so the loop below can poll downloadedBytes each
                    // frame and keep GetDownloadedBytes current while the transfer runs.
                    request.Send(null, () => { return new DownloadHandlerBuffer(); });

                    do
                    {
                        _currentDownloadsBytes = (long)request.downloadedBytes;
                        yield return null;
                    }
                    while (request.isDone == false);

                    if (request.isError || request.didTimeOut)
                    {
                        onError(new RALROVOWebRequestException(request));
                        _isDownloading = false;
                        yield break;
                    }

                    bytes = request.downloadHandler.data;

                    request.url = download._url + MANIFEST_EXTENSION;
                    yield return request.Send(null, () => { return new DownloadHandlerBuffer(); });

                    if (request.isError || request.didTimeOut)
                    {
                        onError(new RALROVOWebRequestException(request));
                        _isDownloading = false;
                        yield break;
                    }

                    manifest = request.downloadHandler.text;
                    
                    AssetBundleCreateRequest create = AssetBundle.LoadFromMemoryAsync(bytes);
                    yield return create;

                    if (create.isDone && create.assetBundle != null)
                    {
                        AddBundle(create.assetBundle);
                        // Progress moves from the current counter into the finished total only
                        // after the bundle has loaded, so a failed bundle does not count as
                        // downloaded.
                        _downloadedBytes += _currentDownloadsBytes;
                        _currentDownloadsBytes = 0;
                        _requiredDownloads.Remove(download);
                        // The disk write runs on a new thread, so the frame is not blocked. The
                        // meta line is written right after, without waiting for the files to be
                        // saved.
                        SaveBundleAndManifestAsync(new AssetBundleSave(LOCAL_ABTEST_DIR + "/" + Path.GetFileName(download._url), bytes, manifest));
                    }
                    else
                    {
                        onError(new InvalidCastException("[ABTestManager] Downloaded byte[] from " + download + " failed to be converted into an AssetBundle"));
                        _isDownloading = false;
                        yield break;
                    }

                    WriteToMeta(download);
                }

            }

            _isDownloading = false;
        }

        /// <summary>
        /// Each call starts its own thread, and nothing waits for it or observes its result.
        /// </summary>
        private static void SaveBundleAndManifestAsync(AssetBundleSave savable)
        {
            new System.Threading.Thread(savable.Save).Start();
        }

        private void WriteToMeta(ABTestArgs args)
        {
            Services.Debugging.Debug.Log("[ABTESTNG] Writing meta: " + ABTestArgs.Serialized(args));
            using (StreamWriter sw = File.AppendText(META_FILE))
            {
                sw.WriteLine(ABTestArgs.Serialized(args));
            }
        }

        /// <summary>
        /// Meta lines are matched by the URL followed by "||". This returns null when no line
        /// matches and an empty string when the file is empty; callers check both with
        /// IsNullOrEmpty.
        /// </summary>
        private string GetRawFromMeta(string url)
        {
            string[] metaText = File.ReadAllLines(META_FILE);
            url += "||";
            if (metaText != null && metaText.Length > 0)
            {
                return metaText.FirstOrDefault(x => x.StartsWith(url));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Rewrites the meta file without any line that contains one of the given names followed by
        /// "||". Reading stops at the first empty line, and only the lines read before it are
        /// written back.
        /// </summary>
        private void DeleteMetaEntry(List<string> fileNames)
        {
            string oldText;
            string finalText = string.Empty;

            foreach (string file in fileNames)
            {
                Services.Debugging.Debug.Log("[ABTESTNG] Deleting meta: " + file);
            }

            using (StreamReader reader = File.OpenText(META_FILE))
            {
                while (!string.IsNullOrEmpty(oldText = reader.ReadLine()))
                {
                    if (fileNames.Any(file => oldText.Contains(file + "||")) == false)
                    {
                        finalText += oldText + Environment.NewLine;
                    }
                    else
                    {
                         Services.Debugging.Debug.Log("[ABTESTNG] Deleted line");
                    }
                }
            }

            File.Delete(META_FILE);
            File.WriteAllText(META_FILE, finalText);
        }

        /// <summary>
        /// Same rewrite as above, but it matches lines that start with this exact URL followed by
        /// "||".
        /// </summary>
        private void DeleteMetaEntry(ABTestArgs args)
        {
            string searchString = args._url + "||";
            string oldText;
            string finalText = string.Empty;

            using (StreamReader reader = File.OpenText(META_FILE))
            {
                while (!string.IsNullOrEmpty(oldText = reader.ReadLine()))
                {
                    if (oldText.StartsWith(searchString) == false)
                    {
                        finalText += oldText + Environment.NewLine;
                    }
                }
            }

            File.Delete(META_FILE);
            File.WriteAllText(META_FILE, finalText);
        }

        #endregion
        #region AssetBundle Access

        /// <summary>
        /// Ignores null and bundles that are already registered. It indexes the bundle's asset
        /// names by lower-case file name only, so lookups ignore folders and case. Dictionary.Add
        /// throws if a different bundle with the same name is added.
        /// </summary>
        public void AddBundle(AssetBundle bundle)
        {
            if (bundle == null || _abTests.Contains(bundle))
            {
                return;
            }

            _abTests.Add(bundle);
            _allAssetNames.Add(bundle.name, new HashSet<string>(bundle.GetAllAssetNames().Select(x => Path.GetFileName(x).ToLower())));
        }

        /// <summary>
        /// Checks bundles in dictionary order and returns on the first match; within one bundle, a
        /// full asset beats a delta. For example, "Assets/UI/Shop.prefab" becomes "shop.prefab",
        /// and a bundle holding only "shop.prefab.diff" gives JSON.
        /// </summary>
        public DiffType GetABTestDiffType(string asset)
        {
            asset = Path.GetFileName(asset).ToLower();

            foreach (string bundleName in _allAssetNames.Keys)
            {
                if (_allAssetNames[bundleName].Contains(asset))
                {
                    return DiffType.FILE;
                }
                else if (_allAssetNames[bundleName].Contains(asset + DELTA_EXTENSION))
                {
                    return DiffType.JSON;
                }
            }
            return DiffType.INVALID;
        }

        /// <summary>
        /// Overwrites fields of original with the JSON text asset named asset + DELTA_EXTENSION.
        /// Every bundle holding that delta is applied in load order, so a later bundle's values win
        /// for fields set in both.
        /// </summary>
        public bool ApplyJSONDiff(UnityEngine.Object original, string assetLoadPath)
        {
            bool result = false;
            assetLoadPath = Path.GetFileName(assetLoadPath).ToLower();
            if (_initialized == false || GetABTestDiffType(assetLoadPath) != DiffType.JSON)
            {
                return result;
            }

            string delta = assetLoadPath + DELTA_EXTENSION;

            foreach (AssetBundle bundle in _abTests)
            {
                if (_allAssetNames[bundle.name].Contains(delta))
                {
                    string text = bundle.LoadAsset<TextAsset>(delta).text;
                    JsonUtility.FromJsonOverwrite(text, original);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null before initialization, when the asset is missing, or when only a delta
        /// exists. Otherwise it loads synchronously from the first loaded bundle that holds the
        /// lower-case file name.
        /// </summary>
        public T LoadFromABTest<T>(string asset) where T : UnityEngine.Object
        {
            asset = Path.GetFileName(asset).ToLower();
            if (_initialized == false || GetABTestDiffType(asset) != DiffType.FILE)
            {
                return null;
            }

            foreach (AssetBundle bundle in _abTests)
            {
                if (_allAssetNames[bundle.name].Contains(asset))
                {
                    return bundle.LoadAsset<T>(asset);
                }
            }
            return null;
        }

        public Coroutine LoadFromABTestAsync<T>(string asset, System.Action<T> onComplete) where T : UnityEngine.Object
        {
            return TaskManager.CreateTask(this.LoadFromABTestAsyncCoroutine<T>(asset, onComplete)).Start();
        }

        /// <summary>
        /// onComplete is called exactly once on every path, with null on a miss, so it must not be
        /// null.
        /// </summary>
        public IEnumerator LoadFromABTestAsyncCoroutine<T>(string asset, System.Action<T> onComplete) where T : UnityEngine.Object
        {
            asset = Path.GetFileName(asset).ToLower();
            if (_initialized == false || GetABTestDiffType(asset) != DiffType.FILE)
            {
                onComplete(null);
                yield break;
            }

            foreach (AssetBundle bundle in _abTests)
            {
                if (_allAssetNames[bundle.name].Contains(asset))
                {
                    AssetBundleRequest request = bundle.LoadAssetAsync<T>(asset);
                    yield return request;
                    onComplete(request.asset as T);
                    yield break;
                }
            }
            onComplete(null);
        }

        /// <summary>
        /// Loads each bundle's assets synchronously and yields the resulting array once per bundle.
        /// </summary>
        public IEnumerator LoadAllAssets()
        {
            foreach (AssetBundle bundle in _abTests)
            {
                yield return bundle.LoadAllAssets();
            }

        }

        /// <summary>
        /// Yields each bundle's async request so a coroutine runner waits for one bundle before
        /// starting the next.
        /// </summary>
        public IEnumerator LoadAllAssetsAsync()
        {
            foreach (AssetBundle bundle in _abTests)
            {
                yield return bundle.LoadAllAssetsAsync();
            }
        }
        #endregion
    }
}
