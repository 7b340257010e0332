/*
 * Queues analytics events in memory, persists them to a binary cache file on thread-pool threads,
 * and posts them in batches of up to 100. The constructor checks the config, queues a background
 * load of the cache file and starts two endless coroutine tasks: the send loop and an end-of-frame
 * loop. Static fields hand data between the worker threads and the main thread, guarded by
 * _saveLocked. CheckSaveStatus runs once per frame; it merges loaded events ahead of the queue and
 * starts a save when one was requested. A failed send puts its events back at the front and raises
 * a retry exponent that lengthens the wait before the next attempt.
 */
using SoltaVex.Core;
using SoltaVex.Services.Debugging;
using SoltaVex.ThirdParty;
using SoltaVex.ThirdParty.LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Debug = SoltaVex.Services.Debugging.Debug;

namespace SoltaVex.Services.Mentor
{
    public class MentorLogger : Logger
    {
        /// <summary>
        /// Used for both loading and saving the cache file; on load, BindToType decides which type
        /// names the formatter may resolve.
        /// </summary>
        public sealed class VersionDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // An empty assembly or type name returns null, which leaves resolution to the
                // formatter's default.
                if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
                {
                    // Only collection types from the core library may be read back from the cache file.
                    if (assemblyName.StartsWith("mscorlib", StringComparison.Ordinal) && typeName.StartsWith("System.Collections.", StringComparison.Ordinal))
                    {
                        // Null means default binding; List<Hashtable> also passes, since its type
                        // name starts with the same prefix.
                        return null;
                    }

                    // Anything else aborts deserialisation; LoadProcess swallows the exception, so
                    // the file's events are not loaded.
                    throw new SerializationException("Unexpected type in cached events file: " + typeName);
                }

                return null;
            }
        }

        /// <summary>
        /// Base endpoint chosen when isDevGame is set; "logBatchEvent/" is appended when a batch is
        /// sent.
        /// </summary>
        private const string MENTOR_DEV_URL = "https://test-events.example/api/events/";
        private const string MENTOR_PROD_URL = "https://events.example/api/events/";

        /// <summary>
        /// Snapshot of _cachedEvents taken on the main thread in CheckSaveStatus and written by
        /// SaveProcess on a worker thread.
        /// </summary>
        private static List<Hashtable> _eventsCurrentlySaving = new List<Hashtable>();
        /// <summary>
        /// Filled by LoadProcess on a worker thread and drained into _cachedEvents by
        /// CheckSaveStatus once _saveLocked is false.
        /// </summary>
        private static List<Hashtable> _newlyLoadedEvents = new List<Hashtable>();
        /// <summary>
        /// True while a load or save runs on the thread pool; CheckSaveStatus does nothing while it
        /// is set, so no save starts before the initial load is merged.
        /// </summary>
        private static bool _saveLocked = false;

        public const float MIN_SEND_CACHED_WAIT_TIME = 1f;
        /// <summary>
        /// Zero after a success or an auth failure; each transport failure raises it by one, up to
        /// config.maxRetryTimeExponent.
        /// </summary>
        private int _retryExponent;
        /// <summary>
        /// Placeholder whose isDone is already true, so the send loop's first check passes; Send is
        /// never called on it.
        /// </summary>
        private MentorRequest _cachedEventsRequest = new MentorRequest("INVALID", null);
        /// <summary>
        /// Events waiting to be sent, oldest first; batches are taken from the front.
        /// </summary>
        private List<Hashtable> _cachedEvents = new List<Hashtable>();
        /// <summary>
        /// Events of the batch in flight; they are re-queued on a transport failure and cleared
        /// after every response.
        /// </summary>
        private List<Hashtable> _pendingEvents = new List<Hashtable>();
        /// <summary>
        /// Set by SaveCachedEventsToDisk and consumed in CheckSaveStatus, so many save requests
        /// within one frame lead to a single write.
        /// </summary>
        private bool _pendingSave;
        private string _mentorUrl;


        /// <summary>
        /// Any empty config field logs a hint and returns before anything starts; events logged
        /// afterwards then stay in memory and are never loaded, saved or sent by this instance.
        /// </summary>
        public MentorLogger()
        {
            if (Mentor.Instance.config.appId == string.Empty)
            {
                Debug.Log("Please set your application ID before sending events. See Mentor.Instance.Setup()");
                return;
            }
            if (Mentor.Instance.config.appSecret == string.Empty)
            {
                Debug.Log("Please set your application secret before sending events. See Mentor.Instance.Setup()");
                return;
            }
            if (Mentor.Instance.config.clientVersion == string.Empty)
            {
                Debug.Log("Please set a client version before sending events. See Mentor.Instance.Setup()");
                return;
            }
            if (Mentor.Instance.config.platform == string.Empty)
            {
                Debug.Log("Please set a platform before sending events. See Mentor.Instance.Setup()");
                return;
            }

            _mentorUrl = Mentor.Instance.config.isDevGame ? MENTOR_DEV_URL : MENTOR_PROD_URL;
            // Locked before the load is queued so CheckSaveStatus cannot start a save that would
            // overwrite the file before it is read.
            _saveLocked = true;
            LogInternal("Loading cached events from " + Mentor.Instance.config.cachedEventsFilePath);
            ThreadPool.QueueUserWorkItem(LoadProcess);
            // The send loop and the per-frame save check each loop forever for the logger's
            // lifetime.
            new global::SoltaVex.ThirdParty.TaskManager.Task(SendCachedEventsLoop(), true);
            new global::SoltaVex.ThirdParty.TaskManager.Task(EndOfFrameLoop(), true);

            // ConnectionTester.isConnected gates every send in the send loop.
            ConnectionTester.StartConnectionPolling();
        }

        /// <summary>
        /// Only requests a save; the write starts in CheckSaveStatus at the end of the frame.
        /// </summary>
        private void SaveCachedEventsToDisk()
        {
            _pendingSave = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread; a missing file, corrupt data or a rejected type leaves
        /// _newlyLoadedEvents as it was, and the lock is released in every case.
        /// </summary>
        static void LoadProcess(object loadState)
        {
            string savePath = Mentor.Instance.config.cachedEventsFilePath;
            if (File.Exists(savePath))
            {
                Stream openFileStream = null;
                try
                {
                    openFileStream = File.Open(savePath, FileMode.Open);
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Binder = new VersionDeserializationBinder();
                    _newlyLoadedEvents = (List<Hashtable>)binFormatter.Deserialize(openFileStream);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (openFileStream != null)
                    {
                        openFileStream.Close();
                    }
                }
            }
            _saveLocked = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread; File.Create truncates the previous cache, so the file
        /// always holds just the last snapshot, and write errors are swallowed before the snapshot
        /// is cleared and the lock released.
        /// </summary>
        static void SaveProcess(object saveInfo)
        {
            Stream SaveFileStream = null;
            try
            {
                SaveFileStream = File.Create(Mentor.Instance.config.cachedEventsFilePath);
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Binder = new VersionDeserializationBinder();
                binFormatter.Serialize(SaveFileStream, _eventsCurrentlySaving);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (SaveFileStream != null)
                {
                    SaveFileStream.Close();
                }
                _eventsCurrentlySaving.Clear();
                _saveLocked = false;
            }
        }

        /// <summary>
        /// Runs on the main thread after each frame renders, so merging and starting saves happen
        /// on the same thread as sending.
        /// </summary>
        IEnumerator EndOfFrameLoop()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Merging loaded events comes before starting a save, so the snapshot written to disk
        /// includes them.
        /// </summary>
        void CheckSaveStatus()
        {
            if (!_saveLocked)
            {
                if (_eventsCurrentlySaving.Count > 0)
                {
                    LogInternal("Successfully saved. Events on disc: " + JsonMapper.ToJson(_eventsCurrentlySaving));
                    _eventsCurrentlySaving.Clear();
                }

                if (_newlyLoadedEvents.Count > 0)
                {
                    LogInternal("Events loaded from disc: " + JsonMapper.ToJson(_newlyLoadedEvents));
                    // Loaded events are older than those logged this session, so they go first:
                    // file [A, B] plus session [C] gives [A, B, C].
                    _cachedEvents.InsertRange(0, _newlyLoadedEvents);
                    _newlyLoadedEvents.Clear();
                }

                if (_pendingSave)
                {
                    _pendingSave = false;
                    _saveLocked = true;
                    // Copies references only; the snapshot shares its Hashtables with
                    // _cachedEvents.
                    _eventsCurrentlySaving.AddRange(_cachedEvents);
                    ThreadPool.QueueUserWorkItem(SaveProcess);
                    LogInternal("Saving cached events to disc at " + Mentor.Instance.config.cachedEventsFilePath);
                }
            }
        }

        /// <summary>
        /// Three outcomes: a server reply with authentication or success false drops the batch and
        /// resets the exponent; a transport error or non-success status re-queues it and backs off;
        /// anything else counts as success.
        /// </summary>
        void OnRequestResponse(string response, WebRequestStatus responseStatus, Hashtable data, string error)
        {
            string mentorEventDataJson = JsonMapper.ToJson(data);
            if (AuthOrSuccessFailed(response))
            {
                _retryExponent = 0;
                LogInternal("Auth/Success failed on data: " + mentorEventDataJson);
            }
            else
            {
                if (!string.IsNullOrEmpty(error) || responseStatus != WebRequestStatus.Success)
                {
                    // With a cap of 3, consecutive failures give exponents 1, 2, 3, 3 and so on.
                    _retryExponent = Mathf.Min(++_retryExponent, Mentor.Instance.config.maxRetryTimeExponent);
                    // Inserting at the front keeps the failed batch ahead of events logged while
                    // it was in flight.
                    _cachedEvents.InsertRange(0, _pendingEvents);
                }
                else
                {
                    LogInternal("Received Mentor Response without Http/system error. Response: " + response);
                    _retryExponent = 0;
                }

                if (error == null)
                {
                    error = "N/A";
                }
                LogInternal("Received Mentor Response Code " + responseStatus + " with " + Environment.NewLine +
                  "error: " + error + Environment.NewLine +
                  "text: " + response + Environment.NewLine +
                  "data: " + mentorEventDataJson);
            }
            _pendingEvents.Clear();
        }

        /// <summary>
        /// True only when the response parses to a JSON object that has both keys and either one is
        /// false; empty, unparseable or incomplete replies give false, so the HTTP status decides
        /// instead.
        /// </summary>
        bool AuthOrSuccessFailed(string response)
        {
            if (!string.IsNullOrEmpty(response))
            {
                Hashtable mentorResponse;
                try
                {
                    mentorResponse = JsonMapper.ToObject<Hashtable>(response);
                }
                catch (Exception)
                {
                    return false;
                }
                if (mentorResponse != null)
                {
                    if (mentorResponse.ContainsKey("authentication") && mentorResponse.ContainsKey("success"))
                    {
                        if (!bool.Parse(mentorResponse["authentication"].ToString()) || !bool.Parse(mentorResponse["success"].ToString()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override void LogEvent(MentorEvent mentorEvent)
        {
            // Each event is stamped, queued and triggers a save request; several in one frame
            // share one write.
            CacheEvent(GetEventData(mentorEvent));
        }

        public override void LogBatchEvents(List<MentorEvent> mentorEvents)
        {
            for (int i = 0; i < mentorEvents.Count; i++)
            {
                CacheEvent(GetEventData(mentorEvents[i]));
            }
        }

        void CacheEvent(Hashtable eventData)
        {
            _cachedEvents.Add(eventData);
            SaveCachedEventsToDisk();
        }

        /// <summary>
        /// Signs each unsigned event in place, so a re-queued event keeps its first signature, then
        /// flattens every value to a string: dictionaries and lists to JSON, booleans to "1" or
        /// "0", anything else via ToString.
        /// </summary>
        Hashtable CreateBatchDataFromEvents(List<Hashtable> mentorEventDatas)
        {
            List<Hashtable> readyEvents = new List<Hashtable>();

            for (int i = 0; i < mentorEventDatas.Count; i++)
            {
                Hashtable mentorEventData = mentorEventDatas[i];
                Hashtable formattedData = new Hashtable();

                // Hashtable's indexer gives null for a missing key, so this also covers events
                // with no signature entry.
                if (mentorEventData["signature"] == null)
                {
                    HMACAuthenticator.SignData(mentorEventData, Mentor.Instance.config.appSecret);
                }

                foreach (string key in mentorEventData.Keys)
                {
                    if (mentorEventData[key] is IDictionary || mentorEventData[key] is IList)
                    {
                        formattedData[key] = JsonMapper.ToJson(mentorEventData[key]);
                    }
                    else if (mentorEventData[key] is bool)
                    {
                        formattedData[key] = (bool)mentorEventData[key] ? "1" : "0";
                    }
                    else
                    {
                        formattedData[key] = mentorEventData[key].ToString();
                    }
                }
                readyEvents.Add(formattedData);
            }

            Hashtable batchData = new Hashtable();
            // Left as a list; MentorRequest.FormatData turns it into a JSON array string before
            // posting.
            batchData["events"] = readyEvents;
            batchData["appId"] = Mentor.Instance.config.appId;
            batchData["platform"] = Mentor.Instance.config.platform;
            batchData["appVersion"] = Mentor.Instance.config.clientVersion;

            // Splits the millisecond time string into seconds and the last three digits, e.g.
            // "12345678" gives timestamp "12345" and milliseconds "678"; this needs at least three
            // digits.
            string unixTimeStampStr = TimeUtils.GetUnixTimeStampInMilliseconds().ToString();
            string unixTimeStampMilliseconds = unixTimeStampStr.Substring(unixTimeStampStr.Length - 3, 3);
            unixTimeStampStr = unixTimeStampStr.Substring(0, unixTimeStampStr.Length - 3);
            batchData["timestamp"] = unixTimeStampStr;
            batchData["milliseconds"] = unixTimeStampMilliseconds;
            return batchData;
        }

        /// <summary>
        /// Each pass sends at most one batch: once events are queued and no request is in flight,
        /// it waits RetryTime, and if still offline or deferred it loops and waits the full delay
        /// again.
        /// </summary>
        IEnumerator SendCachedEventsLoop()
        {
            if (Mentor.Instance.config.showInternalLogs)
            {
                // Status logging runs only when internal logs are enabled.
                new global::SoltaVex.ThirdParty.TaskManager.Task(StatusCheckLoop(), true);
            }
            while (true)
            {
                if (_cachedEvents != null && _cachedEvents.Count > 0 && _cachedEventsRequest.isDone)
                {
                    float retryTime = RetryTime();
                    LogInternal("Sending Loop - Events found, waiting " + retryTime + " seconds before sending request");
                    yield return new WaitForSeconds(retryTime);
                    if (ConnectionTester.isConnected && !deferSendingEvents)
                    {
                        // With 250 cached events, 100 are sent and 150 remain.
                        int eventCount = Mathf.Min(_cachedEvents.Count, 100);
                        List<Hashtable> eventsToSend = _cachedEvents.GetRange(0, eventCount);
                        LogInternal("Sending Loop - Event group created: " + JsonMapper.ToJson(eventsToSend));
                        for (int i = 0; i < eventsToSend.Count; ++i)
                        {
                            // BeforeSendEventData runs on each event before it is moved to
                            // _pendingEvents and signed.
                            BeforeSendEventData(eventsToSend[i]);
                        }
                        _pendingEvents.AddRange(eventsToSend);
                        _cachedEvents.RemoveRange(0, eventCount);
                        int maxEvents = Mentor.Instance.config.maxSavedCachedEvents;
                        // The oldest events beyond the limit are dropped; with a limit of 500 and
                        // 620 left, the first 120 go. In-flight events are not counted.
                        if (_cachedEvents.Count > maxEvents)
                        {
                            _cachedEvents.RemoveRange(0, _cachedEvents.Count - maxEvents);
                        }
                        // Waits for the whole request; OnRequestResponse has already re-queued or
                        // discarded the batch before the save is requested.
                        yield return new global::SoltaVex.ThirdParty.TaskManager.Task(SendCachedEventsLoop(eventsToSend), true);
                        SaveCachedEventsToDisk();
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Exponent zero or below gives the base 5 seconds; otherwise 5·2^n, bounded by the cap
        /// applied in OnRequestResponse.
        /// </summary>
        float RetryTime()
        {
            //1: 10, 2: 20, 3: 40, 4: 80, 5: 160, 6: 320, 7: 640, 8: 1280, 9: 2560, 10: 5120
            return _retryExponent <= 0 ? 5f : Mathf.Pow(2f, _retryExponent) * 5f;
        }

        IEnumerator StatusCheckLoop()
        {
            // One wait object is reused, giving a status line every two seconds.
            WaitForSeconds wait = new WaitForSeconds(2f);
            while (true)
            {
                LogInternal("Connected: " + ConnectionTester.isConnected +
                    "\nHas cached events: " + (_cachedEvents != null && _cachedEvents.Count > 0) +
                    "\nRequest Available: " + _cachedEventsRequest.isDone);
                yield return wait;
            }
        }

        IEnumerator SendCachedEventsLoop(List<Hashtable> mentorEventDatas)
        {
            Hashtable batchData = CreateBatchDataFromEvents(mentorEventDatas);
            // Replacing the request makes the send loop's isDone check refer to this batch.
            _cachedEventsRequest = new MentorRequest(_mentorUrl + "logBatchEvent/", batchData);
            _cachedEventsRequest.onResponseCallback = OnRequestResponse;
            LogInternal("Sending Loop - Sending to endpoint: " + _mentorUrl + "logBatchEvent/");
            yield return new global::SoltaVex.ThirdParty.TaskManager.Task(_cachedEventsRequest.Send(), true);
        }

        /// <summary>
        /// Stamps app config and the current time onto the Hashtable the event returns, mutating
        /// that Hashtable, with the same seconds and milliseconds split as the batch envelope.
        /// </summary>
        Hashtable GetEventData(MentorEvent mentorEvent)
        {
            Hashtable eventData = mentorEvent.GetEventData();
            eventData["appId"] = Mentor.Instance.config.appId;
            eventData["platform"] = Mentor.Instance.config.platform;
            eventData["appVersion"] = Mentor.Instance.config.clientVersion;

            string unixTimeStampStr = TimeUtils.GetUnixTimeStampInMilliseconds().ToString();
            string unixTimeStampMilliseconds = unixTimeStampStr.Substring(unixTimeStampStr.Length - 3, 3);
            unixTimeStampStr = unixTimeStampStr.Substring(0, unixTimeStampStr.Length - 3);
            eventData["timestamp"] = unixTimeStampStr;
            eventData["milliseconds"] = unixTimeStampMilliseconds;
            return eventData;
        }
    }
}
