using System;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Downloads a set of files and reports their size and progress in bytes.
    /// </summary>
    public interface IMultiFileDownloadHandler
    {
        ///<summary>Gets the total size of all files that still need to be downloaded.</summary>
        Coroutine GetBytesToDownload(Action<long> onSizeReceived, Action<Exception> onError);

        ///<summary>The amount of bytes that have been downloaded so far.</summary>
        long GetDownloadedBytes();

        ///<summary>True while the downloads are in progress.</summary>
        bool isDownloading { get; }
    }
}
