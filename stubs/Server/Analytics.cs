// Stand-in for the game's analytics service ("Mentor"): takes the batches the game posts to api/events/logBatchEvent,
// checks their signature when it knows the app's secret, and keeps the events for tests to read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ServerStandIn
{
    public class Analytics
    {
        readonly object _lock = new object();
        readonly Dictionary<string, string> _secrets = new Dictionary<string, string>();
        readonly List<Dictionary<string, string>> _events = new List<Dictionary<string, string>>();

        internal void AddRoutes(Server server)
        {
            server.Route("api/events/logBatchEvent", LogBatchEvent);
        }

        /// <summary>From now on batches of this app must carry a signature made with this secret.</summary>
        public void SetAppSecret(string appId, string secret) { lock (_lock) _secrets[appId] = secret; }

        /// <summary>The events received so far, oldest first; each field as the form carried it.</summary>
        public List<Dictionary<string, string>> Events() { lock (_lock) return _events.Select(e => new Dictionary<string, string>(e)).ToList(); }

        KeyValuePair<int, string> LogBatchEvent(Dictionary<string, string> form)
        {
            form.TryGetValue("appId", out var appId);
            string secret;
            lock (_lock) _secrets.TryGetValue(appId ?? "", out secret);
            if (secret != null && (!form.TryGetValue("signature", out var signature) || signature != Sign(form, secret)))
                return new KeyValuePair<int, string>(401, "{\"authentication\":false,\"success\":false}");
            if (!form.TryGetValue("events", out var json))
                return new KeyValuePair<int, string>(400, "{\"authentication\":true,\"success\":false}");
            var events = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            lock (_lock) _events.AddRange(events);
            return new KeyValuePair<int, string>(200, "{\"authentication\":true,\"success\":true}");
        }

        /// <summary>As the client signs: HMAC-SHA1 keyed by the secret over the fields but the signature, in ordinal key
        /// order, form-encoded as "key=value" joined by '&amp;', followed by the secret; Base64.</summary>
        static string Sign(Dictionary<string, string> form, string secret)
        {
            var keys = form.Keys.Where(k => k != "signature").OrderBy(k => k, StringComparer.Ordinal);
            string query = string.Join("&", keys.Select(k => WebUtility.UrlEncode(k) + "=" + WebUtility.UrlEncode(form[k]))) + secret;
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(query)));
        }
    }
}
