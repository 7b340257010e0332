// Stand-in for the game's backend: starts a session per player and hands out its key with the credits the
// player has not claimed, keeps and returns each player's saved blob, and records claimed credits.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ServerStandIn
{
    public class Backend
    {
        class Credit { public long id; public string message; public string[] items; public bool claimed; }

        readonly object _lock = new object();
        readonly Dictionary<string, string> _sessionKeys = new Dictionary<string, string>();
        readonly Dictionary<string, string> _saves = new Dictionary<string, string>();
        readonly Dictionary<string, List<Credit>> _credits = new Dictionary<string, List<Credit>>();

        internal void AddRoutes(Server server)
        {
            server.Route("backend/session/start", StartSession);
            server.Route("backend/userdata/load", form => InSession(form, player => Ok(_saves.TryGetValue(player, out var blob) ? blob : "")));
            server.Route("backend/userdata/save", form => InSession(form, player => { _saves[player] = form["data"]; return Ok("{}"); }));
            server.Route("backend/credits/claimed", form => InSession(form, player => Claim(player, long.Parse(form["creditId"]))));
        }

        /// <summary>Gives the player a credit batch (anew, unclaimed, when the id was given before); items are Resources paths of item assets.</summary>
        public void AddCreditBatch(string playerId, long id, string message, params string[] itemPaths)
        {
            lock (_lock)
            {
                if (!_credits.ContainsKey(playerId)) _credits[playerId] = new List<Credit>();
                _credits[playerId].RemoveAll(c => c.id == id);
                _credits[playerId].Add(new Credit { id = id, message = message, items = itemPaths });
            }
        }

        /// <summary>The blob last saved for the player, or null.</summary>
        public string GetSave(string playerId)
        {
            lock (_lock) return _saves.TryGetValue(playerId, out var blob) ? blob : null;
        }

        public bool IsCreditClaimed(string playerId, long id)
        {
            lock (_lock) return _credits.TryGetValue(playerId, out var list) && list.Any(c => c.id == id && c.claimed);
        }

        KeyValuePair<int, string> StartSession(Dictionary<string, string> form)
        {
            if (!form.TryGetValue("playerId", out var player) || player.Length == 0) return Fail(400, "playerId missing");
            lock (_lock)
            {
                string key = Guid.NewGuid().ToString("N");
                _sessionKeys[player] = key;
                var credits = _credits.TryGetValue(player, out var list) ? list.Where(c => !c.claimed).Select(c => new { c.id, c.message, c.items }).ToArray() : new object[0];
                return Ok(JsonConvert.SerializeObject(new { sessionKey = key, credits }));
            }
        }

        KeyValuePair<int, string> Claim(string player, long id)
        {
            var credit = _credits.TryGetValue(player, out var list) ? list.FirstOrDefault(c => c.id == id) : null;
            if (credit == null) return Fail(404, "No credit " + id);
            credit.claimed = true;
            return Ok("{}");
        }

        KeyValuePair<int, string> InSession(Dictionary<string, string> form, Func<string, KeyValuePair<int, string>> action)
        {
            form.TryGetValue("playerId", out var player);
            form.TryGetValue("sessionKey", out var key);
            lock (_lock)
            {
                if (player == null || key == null || !_sessionKeys.TryGetValue(player, out var expected) || expected != key) return Fail(401, "No session for this player");
                return action(player);
            }
        }

        static KeyValuePair<int, string> Ok(string body) { return new KeyValuePair<int, string>(200, body); }
        static KeyValuePair<int, string> Fail(int status, string message) { return new KeyValuePair<int, string>(status, message); }
    }
}
