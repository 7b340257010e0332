/*
 * Keeps the store as one file, "localUserData.json", in the given folder or else in
 * Application.persistentDataPath. Load parses the file through GSObject.BuildFromStorage, and Save
 * writes the output of ExportForStorage(true). Both finish before they return and report any
 * exception as a GSError through the callback.
 */
using SoltaVex.GenericStore;
using System;
using System.IO;
using UnityEngine;

namespace SoltaVex.GenericStore
{
public class LocalStoreService : IStoreService
{
	string _dataPath;
    public LocalStoreService(string dataPath = null)
    {
		_dataPath = Path.Combine(!string.IsNullOrEmpty(dataPath) ? dataPath : Application.persistentDataPath, "localUserData.json");
    }

	public bool isRemote
	{
		get
		{
			return false;
		}
	}

    public void Load(Action<GSObject, GSError> onComplete)
    {
        GSObject data = null;
        GSError error = null;

        try
        {
			// When there is no file yet, the callback gets null data and no error, and
			// GenericStore's CompareData then keeps whatever the other services loaded.
			if (File.Exists(_dataPath))
			{

                string content = File.ReadAllText(_dataPath);

                var returnData = GSObject.BuildFromStorage(content);
				data = returnData.Key;
				error = returnData.Value;
			}
        }
        catch (Exception e)
        {
            error = new GSError(GSErrorType.LoadFailed, "Could not load from local storage: " + e.Message);
        }

		if (onComplete != null) 
		{
			onComplete(data, error);
		}
    }

    public void Save(GSObject data, Action<GSError> onComplete)
    {
        GSError error = null;

        try
        {
            string fileContent = data.ExportForStorage(true);

			File.WriteAllText (_dataPath, fileContent);
        }
        catch (Exception e)
        {
            error = new GSError(GSErrorType.SaveFailed, "Could not save to local storage: " + e.Message);
        }

		if (onComplete != null) 
		{
			onComplete(error);
		}
    }
}
}
