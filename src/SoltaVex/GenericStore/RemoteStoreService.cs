using SoltaVex.GenericStore;
using System;
using UnityEngine;

namespace SoltaVex.GenericStore
{
/// <summary>
/// Sends the save through BackendManager; the service callbacks fire whenever the backend answers.
/// </summary>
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
            // onComplete is called from the backend's success or failure callback, not before this
            // method returns, except when LoadGame throws.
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
            string dataContent = string.Empty;
			// Null data is sent as an empty string, not skipped.
			if (data != null) 
			{
				dataContent = data.ExportForStorage (false);
			}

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
            error = new GSError(GSErrorType.SaveFailed, "Could not save to remote storage: " + e.Message);
        }

		// This call runs even when the backend has already reported back, so onComplete can be
		// called more than once, the first time possibly with a null error before the backend
		// answers.
		if (onComplete != null) 
		{
			onComplete(error);
		}
    }
}
}
