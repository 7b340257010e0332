/*
 * Checks internet reachability by sending a GET to one of three fixed endpoints, either once on
 * demand or repeatedly on a timer. Both paths wrap the RunConnectionCheck coroutine in a Task.
 * That coroutine stores the result in isConnected and calls the delegate it was given. On failure
 * it also advances to the next endpoint and saves that index in PlayerPrefs, so later sessions
 * start there. Forced checks share one in-flight task: callers who arrive while it runs add their
 * callback and are all answered together. Polling reports each result to OnConnectionStatusUpdate.
 */
using System.Collections;
using System.Net.Sockets;
using SoltaVex.Services;
using SoltaVex.Services.Debugging;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;
using UnityEngine.Networking;

namespace SoltaVex.Core
{
    public static class ConnectionTester
    {
        public delegate void ConnectionStatusUpdate(bool isConnected);
        public static event ConnectionStatusUpdate OnConnectionStatusUpdate;
        private static event ConnectionStatusUpdate _OnForcedStatusCheck;
        
        
        private static Task _pollTask;
        private static Task _forceTask;

        public static bool isConnected { get; private set; }

        private const string ENDPOINT_INDEX_PREF = "ENDPOINT INDEX";
        private static int _endpointIndex = 0;
        private static readonly string[] _endpoints = new string[] {
            "https://google.com", "https://apple.com", "https://microsoft.com"
        };

        public static float pollSeconds = 10f;
        public static bool showDebugLogs = false;

        static ConnectionTester()
        {
            // The saved index is clamped, so a stored value outside the array still picks a valid
            // endpoint.
            _endpointIndex = Mathf.Clamp(PlayerPrefs.GetInt(ENDPOINT_INDEX_PREF, 0), 0, _endpoints.Length - 1);
            LogInternal("ENDPOINT INDEX: " + _endpointIndex + " = " + _endpoints[_endpointIndex]);
        }

        public static void ForceConnectionTest(ConnectionStatusUpdate onComplete)
        {
            if (_forceTask == null || !_forceTask.Running) {
                // A fresh forced check drops earlier subscribers, so only callers of this run are
                // notified.
                _OnForcedStatusCheck = null;
                _OnForcedStatusCheck += onComplete;

                _forceTask = new Task(RunConnectionCheck(ForceDelegate), true);
                LogInternal("[ConnectionTester] New Force task made.");
            }
            else {
                // The callback joins the running check's invocation list and fires once, when that
                // check completes.
                _OnForcedStatusCheck += onComplete;
                LogInternal("[ConnectionTester] Force task piggybacking on previously active request");
            }
        }

        private static void ForceDelegate(bool connected) {
            // Cleared before subscribers run, so a callback that calls ForceConnectionTest starts
            // a new task instead of piggybacking on the finished one.
            _forceTask = null;
            if(_OnForcedStatusCheck != null) {
                _OnForcedStatusCheck(connected);
            }
        }

        public static void StartConnectionPolling()
        {
            // Only one polling loop exists at a time; repeated calls while it runs do nothing.
            if (_pollTask == null) {
                _pollTask = new Task(PollConnection(), true);
            }
        }

        public static void StopConnectionPolling()
        {
            if (_pollTask != null) {
                _pollTask.Stop();
            }
            _pollTask = null;
        }

        private static IEnumerator PollConnection()
        {
            while (true)
            {
                var startTime = Time.time;

                LogInternal("[ConnectionTester] Polling Connection...");
                var connectionCheckTask = new Task(RunConnectionCheck(PollDelegate), true);

                // Waits for the check to finish before measuring elapsed time, so checks never
                // overlap within this loop.
                while (connectionCheckTask.Running) { yield return null; }

                LogInternal("[ConnectionTester] isConnected: " + isConnected);

                // Checks start about pollSeconds apart. Example: with pollSeconds 10 and a check
                // that took 3 s, the loop waits 7 s. A check longer than 10 s starts the next poll
                // immediately.
                var secondsToNextPoll = Mathf.Max(0f, pollSeconds - (Time.time - startTime));
                if (secondsToNextPoll > 0f) { yield return new WaitForSeconds(secondsToNextPoll); }
            }
        }

        private static void PollDelegate(bool connected) {
            if(OnConnectionStatusUpdate != null) {
                OnConnectionStatusUpdate(connected);
            }
        }

        private static IEnumerator RunConnectionCheck(ConnectionStatusUpdate onComplete) {
            WebRequestStatus status = WebRequestStatus.UnknownError;
            // Arguments after the URL are passed through to RALROVOWebRequestParams as given.
            using (var request = new RALROVOWebRequest(new RALROVOWebRequestParams(_endpoints[_endpointIndex], "GET", 2, 0.5f, 3f)))
            {
                LogInternal("[ConnectionTester] ...Pinging");
                yield return request.Send(null, delegate { return new DownloadHandlerBuffer(); });

                status = request.responseCode.GetResponseCategory();
                
                // Errors are only logged; pass or fail comes from the response code category
                // alone.
                if(!string.IsNullOrEmpty(request.error)) {
                    LogInternal("Err: " + request.error + "\nText: " + request.downloadHandler.text);
                }

                LogInternal("[ConnectionTester] " + status);
                // Only a response mapped to WebRequestStatus.Success counts as connected.
                isConnected = (status == WebRequestStatus.Success);

            }

            //Now run any delegates that were piggybacked on this request
            if(onComplete != null) { onComplete(isConnected); }

            //switch to the next endpoint if this one failed, so we dont hammer the wrong endpoint forever
            if(!isConnected) {
                // Example: with three endpoints, a failure at index 2 wraps back to 0.
                _endpointIndex = (_endpointIndex + 1) % _endpoints.Length;
                PlayerPrefs.SetInt(ENDPOINT_INDEX_PREF, _endpointIndex);
                LogInternal("ENDPOINT INDEX: " + _endpointIndex + " = " + _endpoints[_endpointIndex]);
            }

            yield return null;
        }

        private static void LogInternal(string log) {
            // Messages are dropped unless showDebugLogs is true.
            if(showDebugLogs) {
                SoltaVex.Services.Debugging.Debug.Log("[ConnectionTesterInternal] " + log);
            }
        }
    }
}
