/*
 * Sends one signed form POST and reports the result through a callback. The constructor stores the
 * URL and payload and marks the request idle; Send, run as a coroutine, flattens the payload to
 * strings, signs the flattened copy, posts it as form fields and polls each frame until
 * completion, error or config.requestTimeOut seconds. The callback receives the response text, a
 * status category, the original unflattened data and the error text. isDone is false only while
 * Send runs.
 */
using SoltaVex.Core;
using SoltaVex.Services.Debugging;
using SoltaVex.ThirdParty.LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SoltaVex.Services.Mentor
{
    public class MentorRequest
    {
        /// <summary>
        /// The data argument is the payload given to the constructor, not the flattened form that
        /// was posted.
        /// </summary>
        public delegate void MentorResponseHandler(string text, WebRequestStatus responseCategory, Hashtable data, string error);

        string _url;
        Hashtable _eventData;

        /// <summary>
        /// Write-only from outside; Send checks it for null before each call.
        /// </summary>
        public MentorResponseHandler onResponseCallback { private get; set; }
        public bool isDone { get; private set; }

        public MentorRequest(string url, Hashtable eventData)
        {
            _url = url;
            _eventData = eventData;
            isDone = true;
        }

        public IEnumerator Send()
        {
            isDone = false;
            Hashtable formattedData = FormatData(_eventData.Keys);
            // Signing the flattened copy makes the signature cover the exact strings posted;
            // FormatData already dropped any old signature.
            HMACAuthenticator.SignData(formattedData, Mentor.Instance.config.appSecret);
            WWWForm form = new WWWForm();

            foreach (string key in formattedData.Keys)
            {
                // Every value is a string by now, including the new signature.
                form.AddField(key, formattedData[key].ToString());
            }

            using (UnityWebRequest request = UnityWebRequest.Post(_url, form))
            {
                //send the request
                DateTime end = DateTime.UtcNow.AddSeconds(Mentor.Instance.config.requestTimeOut);
                request.Send();

                //pause the function while we are waiting for a response or error
                while (!request.isError && !request.isDone)
                {
                    // On timeout the request is aborted and the callback gets empty text,
                    // Incomplete and a timeout message; ResponseLogs is skipped.
                    if (DateTime.UtcNow > end)
                    {
                        request.Abort();
                        TimeOutLog();
                        if (onResponseCallback != null)
                        {
                            onResponseCallback(string.Empty, WebRequestStatus.Incomplete, _eventData, "Request Timed Out");
                        }
                        isDone = true;
                        yield break;
                    }
                    yield return null;
                }

                ResponseLogs(request);

                if (onResponseCallback != null)
                {
                    onResponseCallback(request.downloadHandler.text, request.GetResponseCategory(), _eventData, request.error);
                }
            }
            // Also reached after a normal response, once the callback has returned.
            isDone = true;
        }

        /// <summary>
        /// Flattens each value to a string: a List&lt;Hashtable&gt; becomes a JSON array, a
        /// Hashtable a JSON object, a boolean "1" or "0", and anything else, including other
        /// collections, goes through ToString.
        /// </summary>
        private Hashtable FormatData(ICollection keys)
        {
            Hashtable formattedData = new Hashtable();
            foreach (string key in _eventData.Keys)
            {

                if (_eventData[key] is List<Hashtable>)
                {
                    List<Hashtable> hashTableList = _eventData[key] as List<Hashtable>;
                    Hashtable[] eventDataArray = new Hashtable[hashTableList.Count];
                    for (int i = 0; i < hashTableList.Count; i++)
                    {
                        eventDataArray[i] = hashTableList[i];
                    }
                    formattedData[key] = JsonMapper.ToJson(eventDataArray);
                }
                else if (_eventData[key] is Hashtable)
                {
                    formattedData[key] = JsonMapper.ToJson(_eventData[key]);
                }
                else if (_eventData[key] is bool)
                {
                    formattedData[key] = (bool)_eventData[key] ? "1" : "0";
                }
                else
                {
                    formattedData[key] = _eventData[key].ToString();
                }
            }

            // Removes an existing signature so Send can compute a fresh one over the flattened
            // fields.
            if (formattedData.ContainsKey("signature"))
            {
                formattedData.Remove("signature");
            }

            return formattedData;
        }

        void TimeOutLog()
        {
            if (Mentor.Instance.config.showEventResponse)
            {
                SoltaVex.Services.Debugging.Debug.LogWarning("[MentorRequest] response error: Request Timed Out");
            }
        }

        /// <summary>
        /// Logs only when showEventResponse is set; a transport error is logged as a warning,
        /// otherwise the reply's auth and success fields are logged.
        /// </summary>
        void ResponseLogs(UnityWebRequest response)
        {
            if (Mentor.Instance.config.showEventResponse)
            {
                if (!string.IsNullOrEmpty(response.error))
                {
                    SoltaVex.Services.Debugging.Debug.LogWarning("[MentorRequest] response error: " + response.error);
                }
                else
                {
                    try
                    {
                        Hashtable mentorResponse = JsonMapper.ToObject<Hashtable>(response.downloadHandler.text);
                        // Batch envelopes carry no "event" key, so they are labelled "BatchEvent".
                        string eventName = _eventData["event"] != null ? _eventData["event"].ToString() : "BatchEvent";
                        SoltaVex.Services.Debugging.Debug.Log("Event: " + eventName + ", auth: " + mentorResponse["authentication"] + ", success: " + mentorResponse["success"]);
                    }
                    catch (Exception e)
                    {
                        // Parse failures and missing fields are reported here rather than thrown
                        // out of Send.
                        SoltaVex.Services.Debugging.Debug.Log("Exception caught while parsing Mentor response: " + e.Message);
                    }
                }
            }
        }
    }
}
