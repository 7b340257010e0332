/// <summary>
/// This will manage all AssetBundle downloads.
/// </summary>
using System;
using System.Linq;
using UnityEngine;
using SoltaVex.Core;
using TaskManager = SoltaVex.ThirdParty.TaskManager.TaskManager;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks the byte size of each required bundle; a size of 0 means either not yet measured or
/// already downloaded, so size lookups and totals treat both the same way.
/// </summary>
public class AssetManagerDownloads : IMultiFileDownloadHandler
{
    private bool _gotHeaders;
    private long _currentDownloadsBytes;
    private long _downloadedBytes;
    private long _totalRequiredDownload;
    /// <summary>
    /// Keyed by bundle name, so a duplicate name in the constructor array makes Add throw.
    /// </summary>
    private Dictionary<string, long> _requiredDownloads = new Dictionary<string, long>();
    private bool _isDownloading;
    private Action<string> _onBundleDownloaded;
    
    public int requestRetries = 2;
    public float requestTimeout = 15f;
    public float requestRetryDelay = 1f;

    public AssetManagerDownloads(string[] allRequiredBundles, Action<string> onBundleDownloaded)
    {
        _onBundleDownloaded = onBundleDownloaded;

        foreach (string bundle in allRequiredBundles)
            _requiredDownloads.Add(bundle, 0);
    }

    ///<summary>The cached byte size of all required downloads.  This will only
    ///contain data after GetBytesToDownload has completed.</summary>
    public long cachedBytesToDownload
    {
        get { return _totalRequiredDownload; }
    }


    //----------------------------------------------------------------------
    // IMultiFileDownloadHandler Implementation
    //----------------------------------------------------------------------

    #region IMultiFileDownloadHandler

    ///<summary>Gets the total size of all files that need to be downloaded.  This
    ///will include the uncompressed file size of all required bundles.</summary>
    ///<param name="onSizeReceived">Called when the size of all required downloads is received.</param>
    ///<param name="onError">Called when there is an error.</param>
    ///<returns>Coroutine</returns>
    public Coroutine GetBytesToDownload(Action<long> onSizeReceived, Action<Exception> onError)
    {
        return TaskManager.CreateTask(GetContentLengths(onSizeReceived, onError)).Start();
    }
    private IEnumerator GetContentLengths(Action<long> onSizeReceived, Action<Exception> onError)
    {
        // Sizes are fetched only once; after a successful pass later calls report the cached total
        // without asking again.
        if (!_gotHeaders && _requiredDownloads.Keys.Count > 0 && _requiredDownloads.ContainsValue(0))
        {
            bool success = true;

            //I have it this way so that we aren't downloading bundles just because their dependencies are out of date.
            var bundles = _requiredDownloads.Keys.ToArray().Where(x => _requiredDownloads[x] == 0);

            foreach (var bundle in bundles)
            {
                yield return AssetManager.Instance.GetBundleDownloadSize(bundle, (bytes) =>
                {
                    _requiredDownloads[bundle] = bytes;
                }, (error) =>
                {
                    success = false;
                    if (onError != null) onError(error);
                });

                // Stops on the first failure, leaving _gotHeaders false so a later call resumes
                // with the remaining zero-size bundles.
                if (!success) yield break;
            }

            // Sums every entry, measured in this call or earlier, so the total covers all bundles.
            _gotHeaders = true;
            foreach (string bundle in _requiredDownloads.Keys)
            {
                _totalRequiredDownload += _requiredDownloads[bundle];
            }
        }

        // Reports 0 when there were no bundles or nothing was left to measure before headers were
        // ever fetched.
        if (_gotHeaders)
            onSizeReceived(_totalRequiredDownload);
        else
            onSizeReceived(0);
    }

    ///<summary>The amount of bytes that have been downloaded so far.</summary>
    ///<returns>Count of downloaded bytes.</returns>
    public long GetDownloadedBytes()
    {
        // Completed bundles plus the estimated part of the bundle currently downloading.
        return _downloadedBytes + _currentDownloadsBytes;
    }

    ///<summary>Checks to see if multiple downloads are currently in progress.</summary>
    public bool isDownloading
    {
        get { return _isDownloading; }
    }

    ///<summary>Does the actual downloading of the bundles.</summary>
    ///<param name="onComplete">Called when bundles are downloaded.</param>
    ///<param name="onError">Called when there is an error.</param>
    ///<returns>Coroutine</returns>
    public Coroutine DoDownloads(Action onComplete, Action<Exception> onError)
    {
        return TaskManager.CreateTask(DoDownloadsCoroutine(onComplete, onError, null)).Start();
    }

    ///<summary>Does the actual downloading of the bundles.</summary>
    ///<param name="onComplete">Called when bundles are downloaded.</param>
    ///<param name="onError">Called when there is an error.</param>
    ///<param name="onProgress">Called when the progress changes.</param>
    ///<returns>Coroutine</returns>
    public Coroutine DoDownloads(Action onComplete, Action<Exception> onError, Action<long> onProgress)
    {
        return TaskManager.CreateTask(DoDownloadsCoroutine(onComplete, onError, onProgress)).Start();
    }
    private IEnumerator DoDownloadsCoroutine(System.Action onComplete, System.Action<Exception> onError, System.Action<long> onProgress)
    {
        _isDownloading = true;

        bool success = true;
        string[] bundles = _requiredDownloads.Keys.ToArray();

        foreach (string bundle in bundles)
        {
            yield return AssetManager.Instance.DownloadBundle(bundle, () =>
            {
                //Raise an event that the bundle has been downloaded 
                //and file caching has been finished.
                if (_onBundleDownloaded != null) _onBundleDownloaded(bundle);
            }, (error) =>
            {
                success = false;
                _isDownloading = false;
                if (onError != null) onError(error);
            }, (percent) =>
            {
                HandleDownloadProgress(bundle, percent, onProgress);
            });

            // On error, _isDownloading is cleared and onComplete is never called; bundles finished
            // before the error already have size 0.
            if (!success) yield break;

            // Adds the bundle's full size to the completed count and zeroes its entry, so a rerun
            // adds nothing for it and its progress counts 0 bytes.
            _downloadedBytes += _requiredDownloads[bundle];
            _requiredDownloads[bundle] = 0;
        }

        _isDownloading = false;

        //Raise the onComplete event
        if (onComplete != null) onComplete();
    }
    private void HandleDownloadProgress(string bundle, float percent, System.Action<long> onProgress)
    {
        // Progress is estimated from the bundle's known size, e.g. 2,000,000 bytes at percent 0.25
        // gives 500,000. A bundle never measured still has size 0 and adds nothing.
        _currentDownloadsBytes = Convert.ToInt64(_requiredDownloads[bundle] * percent);
        if (onProgress != null) onProgress(GetDownloadedBytes());
    }

    #endregion
}
