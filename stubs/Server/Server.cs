// Stand-in for the game's servers: an HttpListener on 127.0.0.1 that answers form POSTs on the routes its
// parts register (the backend's under /backend/, the analytics service's under /api/events/), the plain GETs of
// the connection tester (path "/") and the geolocation lookup (path "/json/"), and serves the content files (asset
// bundles, manifests, A/B tests) from the folder contentFolder names, by URL path. Start(port) and Stop() are for
// the start and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ServerStandIn
{
    public class Server
    {
        public delegate KeyValuePair<int, string> Handler(Dictionary<string, string> form);

        readonly Dictionary<string, Handler> _routes = new Dictionary<string, Handler>();
        HttpListener _listener;
        Thread _thread;

        public Server()
        {
            backend = new Backend();
            backend.AddRoutes(this);
            analytics = new Analytics();
            analytics.AddRoutes(this);
            // Any answer counts as connected. The server listens on 127.0.0.1 only, so that is the caller's address,
            // and no place is known for it.
            Route("", form => new KeyValuePair<int, string>(200, ""));
            Route("json", form => new KeyValuePair<int, string>(200, "{\"ip\":\"127.0.0.1\",\"city\":\"\",\"region_name\":\"\",\"country_code\":\"\"}"));
        }

        public Backend backend { get; private set; }
        public Analytics analytics { get; private set; }
        public int port { get; private set; }

        /// <summary>Folder of the files a GET or HEAD of a path no route answers gets, e.g. /AssetBundles/Android/1.0.0/main/main.</summary>
        public string contentFolder { get; set; }

        /// <summary>Answers requests to /path with handler; the path has no leading slash.</summary>
        public void Route(string path, Handler handler) { _routes[path] = handler; }

        /// <summary>Port 0 takes a free one; port then tells which.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Server stand-in" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
            _thread.Join(2000);
        }

        void Listen()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var answer = new KeyValuePair<int, string>(404, "No such route");
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                Handler handler;
                string path = context.Request.Url.AbsolutePath.Trim('/'), file = contentFolder == null ? null : Path.Combine(contentFolder, Uri.UnescapeDataString(path));
                if (_routes.TryGetValue(path, out handler)) answer = handler(ParseForm(body));
                else if (file != null && File.Exists(file)) { ServeFile(context, file); return; }
            }
            catch (Exception e)
            {
                answer = new KeyValuePair<int, string>(500, e.Message);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer.Value ?? "");
                context.Response.StatusCode = answer.Key;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        static void ServeFile(HttpListenerContext context, string file)
        {
            var bytes = File.ReadAllBytes(file);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Reads an application/x-www-form-urlencoded body, as WWWForm sends its fields.</summary>
        static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[Decode(key)] = Decode(value);
            }
            return form;
        }

        static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
    }
}
