/*
 * Loads and saves the store as a storage string through BackendManager.instance, which answers
 * through a success callback and a failure callback. Load passes the string to
 * GSObject.BuildFromStorage and reports from whichever callback runs, while Save exports with
 * ExportForStorage(false). Exceptions thrown while either call is being started become LoadFailed
 * or SaveFailed errors.
 */
using SoltaVex.GenericStore;
using System;
using UnityEngine;

namespace SoltaVex.GenericStore
{
public class RemoteStoreService : IStoreService
{
    public RemoteStoreService()
    {
    }

	public bool isRemote
	{
		get
		{
			return true;
		}
	}

    public void Load(Action<GSObject, GSError> onComplete)
    {
        GSObject data = null;
        GSError error = null;

        try
        {
            // onComplete runs from inside the backend's callbacks, so when it runs depends on the
            // backend; GenericStore.Load spins until the callback sets its flag.
            BackendManager.instance.LoadGame((string storageContent) =>
                {
                    var returnData = GSObject.BuildFromStorage(storageContent);

                    data = returnData.Key;
                    error = returnData.Value;
                    if (onComplete != null) 
                    {
                        onComplete(data, error);
                    }
				}, (string err) =>
                {
                    error = new GSError(GSErrorType.LoadFailed, "Could not load from remote storage: " + err);
                    if (onComplete != null) 
                    {
                        onComplete(data, error);
                    }
                });
        }
        catch (Exception e)
        {
            error = new GSError(GSErrorType.LoadFailed, "Could not load from remote storage: " + e.Message);
            if (onComplete != null) 
            {
                onComplete(data, error);
            }
        }
    }

    public void Save(GSObject data, Action<GSError> onComplete)
    {
        GSError error = null;

        try
        {
            // Null data is sent as an empty string.
            string dataContent = string.Empty;
			if (data != null) 
			{
				dataContent = data.ExportForStorage (false);
			}

			// The success callback reads the captured error variable at the moment it runs, not
			// the value it held when the closure was made.
			Action maybeOnComplete = () => { if (onComplete != null) {
						onComplete(error);
					}};
            BackendManager.instance.SaveGame(dataContent, (maybeOnComplete as Action), (string err) =>
                {
                    error = new GSError(GSErrorType.SaveFailed, "Could not save to remote storage: " + err);
                    if (onComplete != null) 
                    {
                        onComplete(error);
                    }
                });
        }
        catch (Exception e)
        {
            // This is the only path that leaves error set before the final check, which then
            // reports it.
            error = new GSError(GSErrorType.SaveFailed, "Could not save to remote storage: " + e.Message);
        }

		// The backend's callbacks answer a save made off the main thread. On the main thread a
		// caller that waits for the answer would block it, so that caller is told at once, as is
		// any caller when the save threw.
		if (onComplete != null && (error != null || SoltaVex.Core.ThreadUtility.onMainThread)) 
		{
			onComplete(error);
		}
    }
}
}
