// Stand-in for Unity 5.6's HTTP API: UnityEngine.Networking (UnityWebRequest, DownloadHandler(Buffer),
// UploadHandler(Raw), IMultipartFormSection) and UnityEngine.WWW / WWWForm. Requests are real HTTP (HttpWebRequest on a
// worker thread, never through a proxy); the main thread sees the outcome through isDone, as a coroutine waiting on
// Send()'s AsyncOperation or on a WWW does. As in 5.6, isError means a system error (no connection, aborted, timed
// out); an HTTP error status is a response (WWW reports it in error, "404 Not Found").
// The redirect setting: UNITY_SERVER_REDIRECT (environment), or UnityStandIn.Network.serverRedirect from code, e.g.
// "http://127.0.0.1:8080". When set, every request's scheme, host and port (and those of each HTTP redirect it follows)
// are replaced by it, path and query kept, so no run reaches another machine. When unset, requests go where the code
// says, as in the player. A WWW of a file:// URL or a plain local path reads that file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityStandIn;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class DownloadHandler : IDisposable
    {
        internal readonly MemoryStream m_buffer = new MemoryStream();
        internal DownloadHandler() { }
        public bool isDone { get; internal set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        protected virtual byte[] GetData() { lock (m_buffer) return m_buffer.ToArray(); }
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Network.Decode(d); }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_data;
        internal UploadHandler() { }
        public byte[] data { get { return m_data; } }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_responseHeaders;
        AsyncOperation m_operation;
        volatile bool m_done, m_aborted;
        HttpWebRequest m_current;
        long m_contentLength = -1;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool chunkedTransfer { get; set; } = true;
        public bool useHttpContinue { get; set; } = true;
        public int redirectLimit { get; set; } = 32;
        /// <summary>Seconds before the request is given up; 0 waits as long as the connection lasts.</summary>
        public int timeout { get; set; }
        public bool isDone { get { return m_done; } }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; } = -1;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        public float downloadProgress
        {
            get { return m_done ? 1f : m_contentLength > 0 ? Math.Min(1f, (float)downloadedBytes / m_contentLength) : 0f; }
        }
        public float uploadProgress
        {
            get
            {
                var body = uploadHandler?.data;
                return m_done ? 1f : body == null || body.Length == 0 ? 0f : (float)uploadedBytes / body.Length;
            }
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT) { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            var data = formData.data;
            r.uploadHandler = new UploadHandlerRaw(data.Length == 0 ? null : data);
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) { return m_requestHeaders.TryGetValue(name, out var v) ? v : null; }
        public string GetResponseHeader(string name)
        {
            var h = m_done ? m_responseHeaders : null;
            return h != null && h.TryGetValue(name, out var v) ? v : null;
        }
        public Dictionary<string, string> GetResponseHeaders() { return m_done ? m_responseHeaders : null; }

        /// <summary>Starts the request; the operation is done when the response (or the failure) is in.</summary>
        public AsyncOperation Send()
        {
            if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_operation = new AsyncOperation();
            if (string.IsNullOrEmpty(url)) { Fail("Cannot connect to destination host", 0); return m_operation; }
            ThreadPool.QueueUserWorkItem(_ => Run());
            return m_operation;
        }

        public void Abort()
        {
            if (m_done || m_operation == null) return;
            m_aborted = true;
            try { m_current?.Abort(); } catch (WebException) { }
            Fail("Request aborted", 0);
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        void Fail(string message, long code)
        {
            lock (m_requestHeaders)
            {
                if (m_done) return;
                isError = true;
                error = message;
                responseCode = code;
                Finish();
            }
        }

        void Finish()
        {
            if (downloadHandler != null) downloadHandler.isDone = true;
            m_done = true;
            m_operation.Complete();
        }

        void Run()
        {
            try
            {
                var target = Network.Redirect(new Uri(url));
                string verb = method;
                byte[] body = uploadHandler?.data;
                for (int hops = 0; ; hops++)
                {
                    var req = (HttpWebRequest)WebRequest.Create(target);
                    req.Proxy = null;
                    req.Method = verb;
                    req.AllowAutoRedirect = false;
                    req.KeepAlive = true;
                    req.ServicePoint.Expect100Continue = useHttpContinue;
                    if (timeout > 0) req.Timeout = req.ReadWriteTimeout = timeout * 1000;
                    foreach (var h in m_requestHeaders) Network.SetHeader(req, h.Key, h.Value);
                    if (body != null && uploadHandler.contentType != null && !m_requestHeaders.ContainsKey("Content-Type")) req.ContentType = uploadHandler.contentType;
                    m_current = req;
                    if (m_aborted) return;
                    if (body != null)
                    {
                        if (chunkedTransfer) req.SendChunked = true; else req.ContentLength = body.Length;
                        using (var s = req.GetRequestStream())
                            for (int off = 0; off < body.Length; off += 16384)
                            {
                                int n = Math.Min(16384, body.Length - off);
                                s.Write(body, off, n);
                                uploadedBytes = (ulong)(off + n);
                            }
                    }
                    HttpWebResponse resp;
                    try { resp = (HttpWebResponse)req.GetResponse(); }
                    catch (WebException e) when (e.Response is HttpWebResponse r) { resp = r; }
                    using (resp)
                    {
                        int code = (int)resp.StatusCode;
                        var location = resp.Headers["Location"];
                        if (code >= 300 && code < 400 && location != null && hops < redirectLimit)
                        {
                            target = Network.Redirect(new Uri(target, location));
                            if (code == 303 || ((code == 301 || code == 302) && verb == kHttpVerbPOST)) { verb = kHttpVerbGET; body = null; }
                            continue;
                        }
                        var headers = resp.Headers.AllKeys.ToDictionary(k => k, k => resp.Headers[k], StringComparer.OrdinalIgnoreCase);
                        m_contentLength = resp.ContentLength;
                        if (downloadHandler != null && verb != kHttpVerbHEAD)
                            using (var s = resp.GetResponseStream())
                            {
                                var buf = new byte[16384];
                                int n;
                                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                                {
                                    lock (downloadHandler.m_buffer) downloadHandler.m_buffer.Write(buf, 0, n);
                                    downloadedBytes += (ulong)n;
                                }
                            }
                        lock (m_requestHeaders)
                        {
                            if (m_done) return;
                            m_responseHeaders = headers;
                            responseCode = code;
                            Finish();
                        }
                        return;
                    }
                }
            }
            catch (WebException e) { Fail(Network.Describe(e), 0); }
            catch (Exception e) { Fail(e.Message, 0); }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public sealed class WWWForm
    {
        readonly List<string> m_names = new List<string>(), m_fileNames = new List<string>(), m_types = new List<string>();
        readonly List<byte[]> m_data = new List<byte[]>();
        bool m_multipart;
        readonly string m_boundary = "----UnityStandInBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e)
        {
            m_names.Add(fieldName); m_fileNames.Add(null); m_types.Add("text/plain; charset=\"" + e.WebName + "\""); m_data.Add(e.GetBytes(value ?? ""));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_multipart = true;
            m_names.Add(fieldName); m_fileNames.Add(fileName ?? fieldName + ".dat"); m_types.Add(mimeType ?? "application/octet-stream"); m_data.Add(contents);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var o = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); };
                for (int i = 0; i < m_names.Count; i++)
                {
                    if (m_multipart)
                    {
                        w("--" + m_boundary + "\r\nContent-Type: " + m_types[i] + "\r\nContent-disposition: form-data; name=\"" + m_names[i] + "\"");
                        if (m_fileNames[i] != null) w("; filename=\"" + m_fileNames[i] + "\"");
                        w("\r\n\r\n");
                        o.Write(m_data[i], 0, m_data[i].Length);
                        w("\r\n");
                    }
                    else
                    {
                        if (i > 0) w("&");
                        w(WWW.EscapeURL(m_names[i]) + "=" + Network.UrlEncode(m_data[i]));
                    }
                }
                if (m_multipart) w("--" + m_boundary + "--\r\n");
                return o.ToArray();
            }
        }
    }

    /// <summary>A GET of a URL (or a read of a local file), waited on as a yield instruction.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_request;
        readonly string m_cacheFile;
        byte[] m_fileBytes;
        string m_fileError;
        AssetBundle m_bundle;
        bool m_bundleRead;

        public WWW(string url)
        {
            this.url = url;
            string file = Network.LocalFile(url);
            if (file != null)
            {
                // The file is read in full before the constructor returns, so isDone is true and
                // bytes is ready at once. Unity's WWW loads a file in the background like any
                // other URL.
                if (File.Exists(file)) m_fileBytes = File.ReadAllBytes(file);
                else m_fileError = "Couldn't open file " + file;
                return;
            }
            m_request = UnityWebRequest.Get(url);
            m_request.Send();
        }

        WWW(string url, string cacheFile) : this(File.Exists(cacheFile) ? new Uri(cacheFile).AbsoluteUri : url)
        {
            this.url = url;
            if (m_request != null) m_cacheFile = cacheFile;
        }

        /// <summary>The bundle at url, from the cache when this version is in it, else downloaded into it.</summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url, Caching.FileFor(url, hash)); }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : s == "" ? "" : Network.UrlEncode(e.GetBytes(s)); }

        public string url { get; private set; }
        public bool isDone { get { return m_request == null || m_request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return m_request == null ? 1f : m_request.downloadProgress; } }

        public string error
        {
            get
            {
                if (m_request == null) return m_fileError;
                if (!m_request.isDone) return null;
                if (m_request.isError) return m_request.error;
                long code = m_request.responseCode;
                return code >= 400 ? code + " " + Network.StatusText(code) : null;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (m_request == null) return m_fileBytes ?? new byte[0];
                if (!m_request.isDone) throw new UnityException("WWW is not ready downloading yet");
                return m_request.downloadHandler.data;
            }
        }

        public string text { get { return isDone ? Network.Decode(bytes) : ""; } }

        /// <summary>The downloaded bytes read as a bundle (see AssetBundles.cs for the stand-in's bundle format).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || error != null) return null;
                if (!m_bundleRead)
                {
                    m_bundleRead = true;
                    var data = bytes;
                    m_bundle = AssetBundle.Read(data, url);
                    if (m_bundle != null && m_cacheFile != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(m_cacheFile));
                        File.WriteAllBytes(m_cacheFile, data);
                    }
                }
                return m_bundle;
            }
        }

        public void Dispose() { m_request?.Dispose(); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

namespace UnityStandIn
{
    /// <summary>Not a Unity API: the stand-in's network setting and helpers.</summary>
    public static class Network
    {
        /// <summary>When set (e.g. "http://127.0.0.1:8080"), every request goes to this scheme, host and port instead of the
        /// one the code names. UNITY_SERVER_REDIRECT sets it at start.</summary>
        public static string serverRedirect = Environment.GetEnvironmentVariable("UNITY_SERVER_REDIRECT");

        internal static Uri Redirect(Uri uri)
        {
            if (string.IsNullOrEmpty(serverRedirect) || uri.IsFile) return uri;
            var to = new Uri(serverRedirect);
            return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }

        /// <summary>The local file a WWW url names (file:// or a rooted path), else null.</summary>
        internal static string LocalFile(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return new Uri(url).LocalPath;
            return Path.IsPathRooted(url) && !url.Contains("://") ? url : null;
        }

        internal static void SetHeader(HttpWebRequest req, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": req.ContentType = value; break;
                case "accept": req.Accept = value; break;
                case "user-agent": req.UserAgent = value; break;
                case "referer": req.Referer = value; break;
                case "content-length": case "host": case "connection": case "transfer-encoding": case "expect": break;
                default: req.Headers[name] = value; break;
            }
        }

        internal static string Describe(WebException e)
        {
            switch (e.Status)
            {
                case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                case WebExceptionStatus.Timeout: return "Request timeout";
                case WebExceptionStatus.RequestCanceled: return "Request aborted";
                default: return e.Message;
            }
        }

        internal static string StatusText(long code)
        {
            var s = ((HttpStatusCode)code).ToString();
            return string.Concat(s.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
        }

        internal static string Decode(byte[] data)
        {
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }

        /// <summary>As WWW.EscapeURL: space as '+', controls, non-ASCII and URL punctuation as %xx.</summary>
        internal static string UrlEncode(byte[] bytes)
        {
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                if (b == ' ') sb.Append('+');
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
