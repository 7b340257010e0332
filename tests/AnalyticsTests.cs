using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Fabric.Crashlytics;
using QuestForBuds;
using SoltaVex.Core;
using SoltaVex.Services.Mentor;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Analytics events, error reports, the player's location, the connection test.</summary>
    public class AnalyticsTests : BootedGameTestBase
    {
        /// <summary>
        /// The id and secret the server is told to check batch signatures against. The
        /// signed-session test expects the game's batches to pass with this pair, and the refusal
        /// test gives the server a different secret.
        /// </summary>
        const string AppId = "YOUR_MENTOR_APP_ID", AppSecret = "YOUR_MENTOR_APP_SECRET";

        /// <summary>Starts the server stand-in before the boot (so a test can set it up); the game reaches it at
        /// the redirect given, or at the server itself.</summary>
        void StartServer(string redirect = null)
        {
            Server = new ServerStandIn.Server { contentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content") };
            // Port 0 lets the system choose a free port, which ServerUrl then reads back from
            // Server.port.
            Server.Start(0);
            // With no redirect the game talks to the server itself. The offline test passes a
            // closed port here instead and switches to ServerUrl before relaunching.
            Network.serverRedirect = redirect ?? ServerUrl;
        }

        string ServerUrl { get { return "http://127.0.0.1:" + Server.port; } }

        /// <summary>
        /// Opens a loopback listener on a system-chosen port, notes the port and closes it at once,
        /// so the URL returned names a port where nothing accepts connections.
        /// </summary>
        static string NothingListening()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        List<Dictionary<string, string>> Received(string eventName)
        {
            // Matches the "event" field of the events recorded so far; each call takes a fresh
            // list, so call it again after waiting to see later arrivals.
            return Server.analytics.Events().Where(e => e["event"] == eventName).ToList();
        }

        /// <summary>Frames (game time for the logger's 5 s wait, wall-clock time for HTTP) until the condition holds.</summary>
        static void WaitFor(Func<bool> condition, string what)
        {
            // 30 is the limit handed to RunUntilReal; if the condition has not held by then, the
            // assertion fails with the given text.
            Assert.True(RunUntilReal(condition, 30), what);
        }

        /// <summary>Sends a marker event and waits until it reaches the server, so every event queued before it has.</summary>
        void Flush(string marker)
        {
            Mentor.Instance.SendEvent(new ActionEvent(marker, null));
            WaitFor(() => Received("action").Any(e => e["action"] == marker), "the marker event did not arrive");
        }

        /// <summary>The analytics cache file's text, or null while it is missing or a worker thread writes it.</summary>
        static string CacheFileText()
        {
            string cacheFile = Mentor.Instance.config.cachedEventsFilePath;
            // The logger's private static flag, read by reflection, to avoid reading a
            // half-written file. Callers test CacheFileText()?.Contains(..) against true or false,
            // so a null result satisfies neither and the wait goes on.
            var saveLocked = typeof(MentorLogger).GetField("_saveLocked", BindingFlags.Static | BindingFlags.NonPublic);
            return File.Exists(cacheFile) && !(bool)saveLocked.GetValue(null) ? Encoding.UTF8.GetString(File.ReadAllBytes(cacheFile)) : null;
        }

        [Fact]
        public void ABatchAnsweredWithAnHtmlErrorPageIsSentAgain()
        {
            StartServer();
            var logBatch = typeof(ServerStandIn.Analytics).GetMethod("LogBatchEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            bool refused = false;
            // The first batch gets a 502 with an HTML body and every later one is handled
            // normally, so a sessionBegin event arrives only if the game sent the refused batch
            // again.
            Server.Route("api/events/logBatchEvent", form =>
            {
                if (refused) return (KeyValuePair<int, string>)logBatch.Invoke(Server.analytics, new object[] { form });
                refused = true;
                return new KeyValuePair<int, string>(502, "<html><body>Bad Gateway</body></html>");
            });
            Boot();
            WaitFor(() => refused, "no batch was sent");
            WaitFor(() => Received("sessionBegin").Any(), "the batch refused with an HTML page was not sent again");
        }

        [Fact]
        public void SessionBeginAtBootReachesTheAnalyticsServerSigned()
        {
            StartServer();
            Server.analytics.SetAppSecret(AppId, AppSecret);   // batches without the right signature are refused
            Boot();
            WaitFor(() => Received("sessionBegin").Any(), "no session begin event arrived");
            // Single also fails if the event arrived twice.
            var begin = Received("sessionBegin").Single();
            Assert.Equal("android", begin["platform"]);
            Assert.Equal(Application.version, begin["appVersion"]);
            // The user field holds JSON text, and the player id must appear as its id member.
            Assert.Contains("\"id\":\"" + PlayerID.GetPlayerID() + "\"", begin["user"]);
            Assert.True(Mentor.Instance.isSessionStarted);
        }

        [Fact]
        public void BatchesTheAnalyticsServerRefusesAreDroppedNotResent()
        {
            StartServer();
            Server.analytics.SetAppSecret(AppId, "another secret");   // the game's signature does not match
            Boot();
            // The events must first appear in the cache file and then leave it, which shows the
            // refused batch is removed rather than kept for retry.
            WaitFor(() => CacheFileText()?.Contains("install") == true, "the events were not cached on disk");
            WaitFor(() => CacheFileText()?.Contains("install") == false, "the refused batch stayed in the cache");
            // With the right secret restored, a flush must bring neither install nor sessionBegin,
            // so the refused events were never resent.
            Server.analytics.SetAppSecret(AppId, AppSecret);
            Flush("after the refusal");
            Assert.Empty(Received("install"));
            Assert.Empty(Received("sessionBegin"));
        }

        [Fact]
        public void EventsLoggedOfflineAreCachedOnDiskAndSentOnTheNextStart()
        {
            StartServer(NothingListening());
            Boot();
            // The install event of this first start is kept in the cache file.
            WaitFor(() => CacheFileText()?.Contains("install") == true, "the events were not cached on disk");
            // Nothing can have reached the server while the game was pointed at the closed port.
            Assert.Empty(Server.analytics.Events());

            // The game is pointed back at the server before relaunching, so the second start can
            // deliver what the first one cached.
            Network.serverRedirect = ServerUrl;
            Relaunch();
            // The second start is not a new install, so the install event received can only come
            // from the first start's cache, and only once.
            Assert.False(Game.userData.newInstall);
            WaitFor(() => Received("install").Any(), "the cached install event was not sent on the next start");
            Assert.Single(Received("install"));
        }

        [Fact]
        public void CurrencyChangesSendCurrencyEventsForGuanoGemsAndPuffPuffOnly()
        {
            StartServer();
            Boot();
            var guano = Resources.Load<CdCurrencyItem>("Data/Items/Baggie Guano");
            // The amount GiveToPlayer returns; it must match the amount in both the currency event
            // and the award event.
            int given = guano.GiveToPlayer("baggie", "test", "Baggie Guano");
            var cash = new MentorInfo { currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Game), source = "cash" };
            Game.userData.UpdateCurrencyAmount(CurrencyType.Game, 40, cash);
            var spend = new MentorInfo { currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Soft), source = "spend" };
            // A change of -25.7 must be reported in currency_out as "amount":25.
            Game.userData.UpdateCurrencyAmount(CurrencyType.Soft, -25.7f, spend);
            // This waits only for the last change made; the assertions below expect the earlier
            // gain to be among the events received by then.
            WaitFor(() => Received("currency").Any(e => e["currency_out"].Contains("\"spend\"")), "no currency event for the spending");

            var currency = Received("currency");
            var gain = currency.Single(e => e["currency_in"].Contains("baggie"));
            Assert.Contains("\"currency\":\"guano\"", gain["currency_in"]);
            // The trailing comma makes the match end at the number, so a given of 5 does not match
            // an amount of 50.
            Assert.Contains("\"amount\":" + given + ",", gain["currency_in"]);
            var award = Received("award").Single(e => e["source"] == "baggie");
            Assert.Equal("guano", award["award_name"]);
            Assert.Equal(given.ToString(), award["amount"]);
            // Cash has no analytics name, so its change sends nothing. Spending sends the truncated positive amount.
            Assert.DoesNotContain(currency, e => e["currency_in"].Contains("\"cash\""));
            // The wallet shows the cash change was applied even though no event was sent for it.
            Assert.Equal(90, Game.userData.wallet.GetAmount(CurrencyType.Game));
            Assert.Contains("\"amount\":25,", currency.Single(e => e["currency_out"].Contains("\"spend\""))["currency_out"]);
            Assert.DoesNotContain(Received("award"), e => e["source"] == "spend");
        }

        [Fact]
        public void ErrorsAreReportedWithThePlayerIdOnlyDuringASession()
        {
            StartServer();
            Boot();
            // Boot must have set the crash reporter's user identifier to the player id.
            Assert.Equal(PlayerID.GetPlayerID(), Crashlytics.userIdentifier);
            Debug.LogError("broken during the session");
            Debug.LogWarning("only a warning");
            Engine.Pause(true);    // session end
            Debug.LogError("broken after the session");
            Engine.Pause(false);   // a new session begins
            // A second sessionBegin shows that resuming started a new session, so every error from
            // both phases has been handled by then.
            WaitFor(() => Received("sessionBegin").Count == 2, "the second session did not begin");

            var errors = Received("error");
            var error = errors.First(e => e["reason"] == "broken during the session");
            Assert.Equal("Error", error["error_type"]);
            Assert.Equal("UnityLog", error["source"]);
            Assert.Contains("ErrorsAreReportedWithThePlayerIdOnlyDuringASession", error["stack_trace"]);   // the caller's trace
            // A warning, and an error logged while paused outside a session, must send no error
            // event.
            Assert.DoesNotContain(errors, e => e["reason"] == "broken after the session" || e["reason"] == "only a warning");
            Assert.Single(Received("sessionEnd"));
        }

        [Fact]
        public void PlayerLocationIsReportedOnceAfterAnOnlineHeartbeat()
        {
            StartServer();
            Boot();
            int heartbeats = 0;
            // Counts every status update the tester raises, whether it reports connected or not.
            ConnectionTester.OnConnectionStatusUpdate += connected => heartbeats++;
            WaitFor(() => Received("userDetails").Any(), "the player's location was not reported");
            Assert.Equal("127.0.0.1", Received("userDetails").Single()["ip"]);
            Assert.True(Game.userData.userDetailsReported);

            // After at least one more heartbeat and a flush there is still one userDetails event,
            // so the report is not repeated once it has been made.
            int seen = heartbeats;
            WaitFor(() => heartbeats > seen, "the connection tester stopped polling");
            Flush("after more heartbeats");
            Assert.Single(Received("userDetails"));
        }

        [Fact]
        public void ConnectionTestReportsUpWithTheServerAndDownWithNothingListening()
        {
            StartServer();
            Boot();
            ConnectionTester.StopConnectionPolling();   // only the forced checks below move the endpoint index
            var results = new List<bool>();
            ConnectionTester.ForceConnectionTest(results.Add);
            ConnectionTester.ForceConnectionTest(results.Add);   // joins the check in flight
            WaitFor(() => results.Count == 2, "the connection test did not finish");
            // Both callbacks receive the result of the single check.
            Assert.Equal(new[] { true, true }, results);
            // The endpoint index saved before the failing check.
            int endpoint = PlayerPrefs.GetInt("ENDPOINT INDEX", 0);

            Network.serverRedirect = NothingListening();
            results.Clear();
            ConnectionTester.ForceConnectionTest(results.Add);   // asked in the frame the check above answered
            WaitFor(() => results.Count == 1, "the connection test did not finish");
            Assert.False(results[0]);
            Assert.False(ConnectionTester.isConnected);
            // The index wraps over three endpoints, so a failure at index 2 moves it to 0.
            Assert.Equal((endpoint + 1) % 3, PlayerPrefs.GetInt("ENDPOINT INDEX", 0));   // the next endpoint is tried next
        }

        [Fact]
        public void GameJobsReportTheirAnalyticsEvents()
        {
            StartServer();
            Boot();
            // The levelUp and plantPurchase events checked below are expected from this upgrade.
            Game.plantControllers.First().Upgrade();
            Flush("first start");
            Assert.Equal("New", Received("install").Single()["install_type"]);
            Assert.Contains(Received("action"), e => e["action"] == "levelUp");
            Assert.Single(Received("plantPurchase"));
            // Events that have been sent must also leave the cache file.
            WaitFor(() => CacheFileText()?.Contains("install") == false, "sent events stayed in the cache file");

            Relaunch();
            Flush("second start");
            Assert.Single(Received("install"));   // only a new install reports one
        }
    }
}
