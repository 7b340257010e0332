/*
 * Adds helpers around UnityWebRequest. One maps response codes to WebRequestStatus categories, one
 * copies a request's basic settings into a new request, and one looks up content length with a
 * HEAD request, run as a TaskManager task that reports the result through a callback.
 */
using System;
using System.Collections;
using SoltaVex.Core;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;
using UnityEngine.Networking;

public static class UnityWebRequestExtensions
{
    /// <summary>Converts HTTP response codes into human-readable response categories.</summary>
    public static WebRequestStatus GetResponseCategory(this long response)
    {
        // -1 and 0 are special cases; every other code is sorted by upper bound, so 302 gives
        // Redirection, 404 gives ClientError, 600 and above give UnknownError, and other negative
        // values give InformationalResponse.
        if (response == -1)
        {
            return WebRequestStatus.Incomplete;
        }
        if (response == 0)
        {
            return WebRequestStatus.SystemError;
        }
        if (response < 200)
        {
            return WebRequestStatus.InformationalResponse;
        }
        if (response < 300)
        {
            return WebRequestStatus.Success;
        }
        if (response < 400)
        {
            return WebRequestStatus.Redirection;
        }
        if (response < 500)
        {
            return WebRequestStatus.ClientError;
        }
        if (response < 600)
        {
            return WebRequestStatus.ServerError;
        }

        return WebRequestStatus.UnknownError;
    }

    /// <summary>Converts HTTP response codes into human-readable response categories.</summary>
    public static WebRequestStatus GetResponseCategory(this UnityWebRequest self)
    {
        return GetResponseCategory(self.responseCode);
    }

    public static UnityWebRequest CloneBasics(this UnityWebRequest self)
    {
        // Copies only these settings onto a new request for the same url; handlers, headers and
        // body are not carried over.
        return new UnityWebRequest(self.url)
        {
            chunkedTransfer = self.chunkedTransfer,
            disposeDownloadHandlerOnDispose = self.disposeDownloadHandlerOnDispose,
            disposeUploadHandlerOnDispose = self.disposeUploadHandlerOnDispose,
            method = self.method,
            redirectLimit = self.redirectLimit,
            useHttpContinue = self.useHttpContinue,
        };
    }

    public static Coroutine GetContentLength(this UnityWebRequest self, Action<long> onComplete)
    {
        // Only the request's url is used; a separate HEAD request is sent.
        return TaskManager.CreateTask(GetContentLengthCoroutine(self.url, onComplete)).Start();
    }

    public static Coroutine GetContentLength(string url, Action<long> onComplete)
    {
        return TaskManager.CreateTask(GetContentLengthCoroutine(url, onComplete)).Start();
    }

    private static IEnumerator GetContentLengthCoroutine(string url, Action<long> onComplete)
    {
        using (UnityWebRequest headerRequest = UnityWebRequest.Head(url))
        {
            yield return headerRequest.Send();

            long contentLength;
            // The callback gets -1 when the request errored or the Content-Length header is
            // missing or not a valid Int64; the using block disposes the request after the
            // callback returns.
            if (!headerRequest.isError && Int64.TryParse(headerRequest.GetResponseHeader("Content-Length"), out contentLength))
            {
                onComplete(contentLength);
            }
            else
            {
                onComplete(-1);
            }
        }
    }
}
