using System;
using System.Collections;
using System.Collections.Generic;
using QuestForBuds;
using SoltaVex.Core;
using SoltaVex.ThirdParty.LitJson;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the game's backend, at the root and routes of BackendSettings. A session started for
/// the player gives the key that every later call carries, and the credits waiting for the player.
/// Requests always start on the main thread, and every callback runs there whenever the backend
/// answers.
/// </summary>
public class BackendManager
{
    #region Constants
    private const int MAX_RETRIES = 2;
    private const float SECONDS_BETWEEN_RETRIES = 1f;
    private const float TIMEOUT_SECONDS = 10f;
    #endregion

    #region Members
    private static BackendManager _instance;
    private BackendSettings _settings;
    /// <summary>
    /// Null until a session has started; calls made without it fail without reaching the backend.
    /// </summary>
    private string _sessionKey;
    #endregion

    #region Properties
    public static BackendManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BackendManager();
            }
            return _instance;
        }
    }

    private BackendSettings settings
    {
        get
        {
            if (_settings == null)
            {
                _settings = Resources.Load<BackendSettings>(Constants.PATH_BACKEND_SETTINGS);
            }
            return _settings;
        }
    }
    #endregion

    #region Public API
    /// <summary>
    /// onSessionStarted is called whether or not the session could start, so the game goes on with
    /// its local data when the backend can't be reached.
    /// </summary>
    public void StartSession(Action onSessionStarted)
    {
        OnMainThread(() =>
        {
            WWWForm form = new WWWForm();
            form.AddField("playerId", PlayerID.GetPlayerID());
            Send(settings.startSessionRoute, form, (string response) =>
            {
                JsonData answer = JsonMapper.ToObject(response);
                _sessionKey = (string)answer["sessionKey"];
                if (answer.Keys.Contains("credits"))
                {
                    ReceiveCredits(answer["credits"]);
                }
                if (onSessionStarted != null)
                {
                    onSessionStarted();
                }
            }, (string err) =>
            {
                Debug.LogWarning("Backend session could not start: " + err);
                if (onSessionStarted != null)
                {
                    onSessionStarted();
                }
            });
        });
    }

    /// <summary>
    /// onLoaded gets the saved blob as it was sent, or an empty string when nothing is saved yet.
    /// </summary>
    public void LoadGame(Action<string> onLoaded, Action<string> onError)
    {
        OnMainThread(() => Send(settings.loadUserDataRoute, SessionForm(), onLoaded, onError));
    }

    public void SaveGame(string data, Action onSaved, Action<string> onError)
    {
        OnMainThread(() =>
        {
            WWWForm form = SessionForm();
            form.AddField("data", data);
            Send(settings.saveUserDataRoute, form, (string response) =>
            {
                if (onSaved != null)
                {
                    onSaved();
                }
            }, onError);
        });
    }

    public void UpdateClaimedCredits(long creditId, Action<long> onOk, Action<long, string> onError)
    {
        OnMainThread(() =>
        {
            WWWForm form = SessionForm();
            form.AddField("creditId", creditId.ToString());
            Send(settings.claimedCreditRoute, form, (string response) =>
            {
                if (onOk != null)
                {
                    onOk(creditId);
                }
            }, (string err) =>
            {
                if (onError != null)
                {
                    onError(creditId, err);
                }
            });
        });
    }
    #endregion

    #region Internal Logic
    private static void OnMainThread(Action action)
    {
        // The remote store saves from a worker thread; requests and coroutines belong to the main
        // thread.
        if (ThreadUtility.onMainThread)
        {
            action();
        }
        else
        {
            ThreadUtility.QueueOnMainThread(action);
        }
    }

    private WWWForm SessionForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("playerId", PlayerID.GetPlayerID());
        form.AddField("sessionKey", _sessionKey ?? string.Empty);
        return form;
    }

    private void Send(string route, WWWForm form, Action<string> onSuccess, Action<string> onError)
    {
        if (route != settings.startSessionRoute && string.IsNullOrEmpty(_sessionKey))
        {
            if (onError != null)
            {
                onError("No backend session.");
            }
            return;
        }

        RALROVOWebRequestParams requestParams = new RALROVOWebRequestParams(settings.rootUri + route, UnityWebRequest.kHttpVerbPOST, MAX_RETRIES, SECONDS_BETWEEN_RETRIES, TIMEOUT_SECONDS);
        RALROVOWebRequest request = new RALROVOWebRequest(requestParams, form);
        request.Send((RALROVOWebRequest req) =>
        {
            string text = !req.didTimeOut && req.downloadHandler != null ? req.downloadHandler.text : null;
            string error = null;
            if (req.didTimeOut)
            {
                error = "Request timed out: " + req.url;
            }
            else if (req.isError || req.responseCode >= 400)
            {
                error = string.IsNullOrEmpty(text) ? req.error : text;
            }
            req.Dispose();

            if (error == null)
            {
                if (onSuccess != null)
                {
                    onSuccess(text ?? string.Empty);
                }
            }
            else if (onError != null)
            {
                onError(error);
            }
        });
    }

    /// <summary>
    /// Each credit names its items by their Resources path. The backend hands out every credit not
    /// yet claimed at each session start; CreditsManager keeps a credit the save already claimed
    /// from being given twice.
    /// </summary>
    private void ReceiveCredits(JsonData credits)
    {
        List<CreditsManager.CreditBatch> batches = new List<CreditsManager.CreditBatch>();
        foreach (JsonData credit in (IList)credits)
        {
            CreditsManager.CreditBatch batch = new CreditsManager.CreditBatch((long)credit["id"], (string)credit["message"]);
            foreach (JsonData itemPath in (IList)credit["items"])
            {
                batch.AddItem(Resources.Load<BaseItem>((string)itemPath));
            }
            batches.Add(batch);
        }

        if (batches.Count > 0)
        {
            TaskManager.CreateTask(RegisterCreditsOnceUserDataLoaded(batches)).Start();
        }
    }

    /// <summary>
    /// The session starts before the save is loaded, and CreditsManager drops a credit that comes
    /// while there is no user data, so the credits wait for it here.
    /// </summary>
    private IEnumerator RegisterCreditsOnceUserDataLoaded(List<CreditsManager.CreditBatch> batches)
    {
        while (!CdGameManager.isAvailable() || !CdGameManager.instance.isUserDataLoaded)
        {
            yield return null;
        }

        foreach (CreditsManager.CreditBatch batch in batches)
        {
            CreditsManager.instance.RegisterCreditBatch(batch);
        }
    }
    #endregion
}
