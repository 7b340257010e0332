/*
 * Wraps a UnityWebRequest in a send that retries and has a time limit, and runs it as a
 * TaskManager coroutine. Construction copies a params struct and optional form data. Each attempt
 * of Send builds a fresh UnityWebRequest from the stored URL, method, form and header dictionary,
 * waits on it against a wall-clock deadline, and retries on error or timeout until the attempt
 * count passes maxRetries. Most response properties read straight through to the current attempt's
 * request, which is replaced on each retry and released by Dispose or Abort. Normal completion and
 * Abort both end in the same onComplete callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;
using UnityEngine.Networking;

namespace SoltaVex.Core
{
    /// <summary>
    /// Ties an exception to the request that failed; the one-argument constructor builds its
    /// message from that request's timeout or error state.
    /// </summary>
    public class RALROVOWebRequestException : Exception
    {
        public RALROVOWebRequestException(RALROVOWebRequest request) : base(TryGetMessage(request))
        {
            failedRequest = request;
        }

        public RALROVOWebRequestException(RALROVOWebRequest request, string message) : base(message)
        {
            failedRequest = request;
        }

        public RALROVOWebRequestException(RALROVOWebRequest request, string message, Exception innerException) : base(message, innerException)
        {
            failedRequest = request;
        }

        public RALROVOWebRequestException(RALROVOWebRequest request, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            failedRequest = request;
        }

        private static string TryGetMessage(RALROVOWebRequest request)
        {
            string message = string.Empty;
            // Timeout is checked first, so a request that was aborted for timing out gets the
            // timeout message even if isError is also set; a request with neither gets an empty
            // message.
            if (request.didTimeOut)
            {
                message = $"RALROVOWebRequest timed out at url: {request.url}";
            }
            else if(request.isError)
            {
                message = $"RALROVOWebRequest failed at url: {request.url} with response code: {request.responseCode} and error: {request.error}";
            }

            return message;
        }

        public RALROVOWebRequest failedRequest
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Settings copied into a RALROVOWebRequest at construction; later changes to this struct do
    /// not reach a request already built.
    /// </summary>
    public struct RALROVOWebRequestParams
    {
        public string url;
        public string method;
        public int maxRetries;
        public float secondsBetweenRetries;
        public float timeoutSeconds;

        public RALROVOWebRequestParams(string url, string method, int maxRetries, float secondsBetweenRetries, float timeoutSeconds)
        {
            this.url = url;
            this.method = method;
            this.maxRetries = maxRetries;
            this.secondsBetweenRetries = secondsBetweenRetries;
            this.timeoutSeconds = timeoutSeconds;
        }
    }
        
    public class RALROVOWebRequest : IDisposable
    {
        /// <summary>
        /// Every setting is copied out of the struct, and requestParams.method overwrites the GET
        /// default set by the field initializer, so the struct must carry the method.
        /// </summary>
        public RALROVOWebRequest(RALROVOWebRequestParams requestParams)
        {
            _requestUrl = requestParams.url;
            _requestMethod = requestParams.method;
            _maxRetries = requestParams.maxRetries;
            _secondsBetweenRetries = requestParams.secondsBetweenRetries;
            _timeoutSeconds = requestParams.timeoutSeconds;
            _formData = null;
        }

        public RALROVOWebRequest(RALROVOWebRequestParams requestParams, WWWForm formData) : this(requestParams)
        {
            _formData = formData;
        }

        /// <summary>
        /// Each multipart section is added to a new WWWForm as binary data, using the section's
        /// name, bytes, file name and content type.
        /// </summary>
        public RALROVOWebRequest(RALROVOWebRequestParams requestParams, List<IMultipartFormSection> formData) : this(requestParams)
        {
            _formData = new WWWForm();
            foreach (IMultipartFormSection section in formData)
            {
                _formData.AddBinaryData(section.sectionName, section.sectionData, section.fileName, section.contentType);
            }
        }

        /// <summary>
        /// Marked obsolete with the error flag set, so any call fails to compile; the body is
        /// empty, like the overload below.
        /// </summary>
        [Obsolete("Use these params to create a RALROVOWebRequestParams object", true)]
        public RALROVOWebRequest(string requestUrl, string requestMethod, int maxRetries, float secondsBetweenRetries, float timeoutSeconds)
        {
        }

        [Obsolete("Use these params to create a RALROVOWebRequestParams object", true)]
        public RALROVOWebRequest(UnityWebRequest request, int maxRetries, float secondsBetweenRetries, float timeoutSeconds)
        {
        }

        public bool aborted
        {
            get { return _aborted; }
        }

        public bool didTimeOut
        {
            get { return _timedOut; }
        }

        /// <summary>
        /// This and the other pass-through members read _currRequest, which is null before the
        /// first Send, after Dispose or Abort, and during the wait between retry attempts.
        /// </summary>
        public ulong downloadedBytes
        {
            get { return _currRequest.downloadedBytes; }
        }

        public DownloadHandler downloadHandler
        {
            get { return _currRequest.downloadHandler; }
        }

        public float downloadProgress
        {
            get { return _currRequest.downloadProgress; }
        }

        public string error
        {
            get { return _currRequest.error; }
        }

        public bool isActive
        {
            // True only while an attempt's request exists and UnityWebRequest has not finished it;
            // it is false during the wait between retries.
            get { return _currRequest != null && !_currRequest.isDone; }
        }

        public bool isDone
        {
            // Set only when the send loop finishes or Abort runs, and cleared again by the next
            // Send.
            get { return _isDone; }
        }

        public bool isError
        {
            get { return _currRequest.isError; }
        }

        public string method
        {
            get { return _requestMethod; }
            set { _requestMethod = value; }
        }

        public long responseCode
        {
            get { return _currRequest.responseCode; }
        }

        public ulong uploadedBytes
        {
            get { return _currRequest.uploadedBytes; }
        }

        public UploadHandler uploadHandler
        {
            get { return _currRequest.uploadHandler; }
        }

        public float uploadProgress
        {
            get { return _currRequest.uploadProgress; }
        }

        public string url
        {
            get { return _requestUrl; }
            set { _requestUrl = value; }
        }

        public void Dispose()
        {
            if(_currRequest != null)
            {
                _currRequest.Dispose();
                _currRequest = null;
            }
        }

        /// <summary>
        /// Sends a separate HEAD request to the current url through the extension helper,
        /// independent of any send in progress.
        /// </summary>
        public Coroutine GetContentLength(Action<long> onComplete)
        {
            return UnityWebRequestExtensions.GetContentLength(url, onComplete);
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return _currRequest.GetResponseHeaders();
        }

        public string GetResponseHeader(string name)
        {
            return _currRequest.GetResponseHeader(name);
        }

        /// <summary>
        /// Returns the live dictionary, so edits made through it apply to every later attempt,
        /// because SetupHeaders reads it when each attempt is built.
        /// </summary>
        public Dictionary<string, string> GetRequestHeaders()
        {
            return _requestHeaders;
        }

        public string GetRequestHeader(string name)
        {
            if (_requestHeaders.ContainsKey(name))
            {
                return _requestHeaders[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the header, or overwrites the value when the name is already present.
        /// </summary>
        public void SetRequestHeader(string name, string val)
        {
            if (!_requestHeaders.ContainsKey(name))
            {
                _requestHeaders.Add(name, val);
            }
            else
            {
                _requestHeaders[name] = val;
            }
        }

        public void RemoveRequestHeader(string name)
        {
            if(_requestHeaders.ContainsKey(name))
            {
                _requestHeaders.Remove(name);
            }
        }

        public void ClearRequestHeaders()
        {
            _requestHeaders.Clear();
        }

        /// <summary>
        /// Acts only while a request is in flight or the send task is still running and not done;
        /// otherwise, for example on a second Abort, it returns false and changes nothing.
        /// </summary>
        public bool Abort()
        {
            bool success = false;

            if (isActive || (!_isDone && _task != null && _task.Running))
            {
                _numAttempts = 0;

                if (_currRequest != null)
                {
                    _currRequest.Abort();
                }

                _timedOut = false;
                _aborted = true;
                // Setting _aborted and _isDone before stopping the task and calling back means
                // SendCoroutine's _aborted checks after each yield exit without reaching its own
                // onComplete call.
                _isDone = true;
                
                if(_task != null && _task.Running)
                {
                    _task.Stop();
                }

                // Callbacks see aborted as true and didTimeOut as false, and can still read the
                // request because it is disposed only afterwards.
                if(_onComplete != null)
                {
                    _onComplete(this);
                }

                if (_currRequest != null)
                {
				    _currRequest.Dispose();
				    _currRequest = null;
                }

                success = true;
            }

            return success;
        }

		public Coroutine Send()
		{
            return Send(null, null, null, null);
        }

		public Coroutine Send(Action<RALROVOWebRequest> onComplete)
		{
            return Send(onComplete, null, null, null);
        }

        public Coroutine Send(Action<RALROVOWebRequest> onComplete, Action<RALROVOWebRequest> onRetry)
        {
            return Send(onComplete, onRetry, null, null);
        }

		public Coroutine Send(Action<RALROVOWebRequest> onComplete, Func<DownloadHandler> createDownloadHandler)
		{
            return Send(onComplete, null, createDownloadHandler, null);
        }

        public Coroutine Send(Action<RALROVOWebRequest> onComplete, Func<UploadHandler> createUploadHandler)
        {
            return Send(onComplete, null, null, createUploadHandler);
        }

        public Coroutine Send(Action<RALROVOWebRequest> onComplete, Action<RALROVOWebRequest> onRetry, Func<DownloadHandler> createDownloadHandler)
        {
            return Send(onComplete, onRetry, createDownloadHandler, null);
        }

        public Coroutine Send(Action<RALROVOWebRequest> onComplete, Action<RALROVOWebRequest> onRetry, Func<UploadHandler> createUploadHandler)
        {
            return Send(onComplete, onRetry, null, createUploadHandler);
        }

        /// <summary>
        /// Every Send overload funnels here; each call wraps a new coroutine in a new Task and
        /// replaces _task, which is what Abort checks.
        /// </summary>
        public Coroutine Send(Action<RALROVOWebRequest> onComplete, Action<RALROVOWebRequest> onRetry, Func<DownloadHandler> createDownloadHandler, Func<UploadHandler> createUploadHandler)
        {
            _task = new Task(SendCoroutine(onComplete, onRetry, createDownloadHandler, createUploadHandler), true);
            return _task.coroutine;
        }

		private IEnumerator SendCoroutine(Action<RALROVOWebRequest> onComplete, Action<RALROVOWebRequest> onRetry, Func<DownloadHandler> createDownloadHandler, Func<UploadHandler> createUploadHandler)
		{
            // A finished request from an earlier send is released, so the same object can be sent
            // again; only an attempt still running keeps isActive true, and that throws on the
            // coroutine's first step.
            if(_currRequest != null && _currRequest.isDone)
            {
                _currRequest.Dispose();
                _currRequest = null;
            }

            if(isActive)
            {
                throw new InvalidOperationException("[RALROVOWebRequest] Cannot send an alreading sending request. Wait until 'isActive' is false");
            }

            // The pause between retries has a floor of half a second, so a setting of 0 gives 0.5
            // s; one WaitForSeconds instance is reused for every retry.
            var wait = new WaitForSeconds(Mathf.Max(0.5f, _secondsBetweenRetries));

			_onComplete = onComplete;

            _numAttempts = 0;

			_isDone = false;
            _aborted = false;

			// Attempts run from 1 to maxRetries + 1, so maxRetries 2 allows up to three sends.
			while(_numAttempts <= _maxRetries)
			{
				_numAttempts++;

                _timedOut = false;

                // The deadline is set per attempt in whole seconds with a minimum of one, so 2.7
                // becomes 2 s and 0.4 becomes 1 s.
                _endTime = DateTime.UtcNow + new TimeSpan(0, 0, Mathf.Max(1, (int)_timeoutSeconds));
				_currRequest = SetupNewRequest();

				// Stored headers are applied after the request is built, on top of any form
				// headers SetupNewRequest set.
				SetupHeaders(_currRequest);

				// The handler factories run once per attempt because each attempt gets a new
				// request; a handler they return replaces the one Post or Put attached.
				if(createDownloadHandler != null)
				{
					_currRequest.downloadHandler = createDownloadHandler();
				}

                if (createUploadHandler != null)
				{
                    _currRequest.uploadHandler = createUploadHandler();
				}

                _currRequest.Send();

                while(!_currRequest.isDone)
				{
                    // On timeout the loop aborts the request; the retry path below
                    // disposes it, and the final attempt keeps it so callers can inspect it.
                    if(DateTime.UtcNow > _endTime)
					{
                        _timedOut = true;
                        _currRequest.Abort();
                        break;
					}

                    // The deadline is checked once per frame against UtcNow, so it measures
                    // wall-clock time and not frames.
                    yield return null;

                    if(_aborted)
					{
                        yield break;
					}
				}
                
				// Only attempts up to maxRetries may retry; the result of attempt maxRetries + 1,
				// success or failure, is kept in _currRequest and reported.
				if(_numAttempts <= _maxRetries)
				{
                    if (_currRequest.isError || _timedOut)
					{
						// onRetry sees the failed request before it is disposed, so it can read
						// the error or response code.
						if(onRetry != null)
						{
							onRetry(this);
						}

						_currRequest.Dispose();
						_currRequest = null;

						yield return wait;

                        // An Abort during the wait ends the coroutine here, since Abort has
                        // already invoked onComplete.
                        if(_aborted)
						{
                            yield break;
						}
                    }
					else
					{
						break;
					}
				}
			}

      		// Reached after a success breaks the loop, or after the last attempt, whatever its
      		// outcome.
      		_isDone = true;

			if(_onComplete != null)
			{
				_onComplete(this);
			}

		}

        /// <summary>
        /// POST with a form uses UnityWebRequest.Post. PUT with a form sends the form's raw bytes
        /// and copies the form's own headers, such as its content type. Any other method, or POST
        /// or PUT without a form, gets a bare request with the method and no handlers.
        /// </summary>
        private UnityWebRequest SetupNewRequest()
		{
			UnityWebRequest req = null;

			if(_requestMethod == UnityWebRequest.kHttpVerbPOST)
			{
                if(_formData != null)
                {
                    req = UnityWebRequest.Post(_requestUrl, _formData);
                }
			}
			else if (_requestMethod == UnityWebRequest.kHttpVerbPUT)
			{
                if(_formData != null)
                {
                    req = UnityWebRequest.Put(_requestUrl, _formData.data);
                    foreach (var header in _formData.headers)
                    {
                        req.SetRequestHeader(header.Key, header.Value);
                    }
                }
			}

            req = req ?? new UnityWebRequest(_requestUrl, _requestMethod);

			return req;
		}

		private void SetupHeaders(UnityWebRequest req)
		{
			foreach(var header in _requestHeaders)
			{
				req.SetRequestHeader(header.Key, header.Value);
			}
		}

		private bool _aborted;
		private bool _timedOut;
		private bool _isDone;
		/// <summary>
		/// Counts sends in the current Send call; Abort resets it to zero.
		/// </summary>
		private int _numAttempts;

		private DateTime _endTime;

		private WWWForm _formData;

		private UnityWebRequest _currRequest;
        private Task _task;

		private Action<RALROVOWebRequest> _onComplete;

		private Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
		private string _requestUrl = string.Empty;
		private string _requestMethod = UnityWebRequest.kHttpVerbGET;

		private int _maxRetries;
		private float _secondsBetweenRetries;
		private float _timeoutSeconds;
	}
}
