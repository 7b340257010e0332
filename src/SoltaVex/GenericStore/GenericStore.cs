namespace SoltaVex.GenericStore
{
	using SoltaVex.GenericStore;
	using SoltaVex.Core;
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Threading;

    /// <summary>
    /// Process-wide store that holds the single root save object and fans saves and loads out to
    /// local and remote services.
    /// </summary>
    public class GenericStore
    {
		public const string KEY_DATA_VERSION = "data_version";
		
        private static GenericStore _instance;

		private bool _isInitialized;
		/// <summary>
		/// Set by SetDirty and Set; Save returns at once while it is false, so changes made without
		/// either never reach storage.
		/// </summary>
		private bool _isDirty;

		private GSObject _data;
		private List<IStoreService> _remoteServices = new List<IStoreService>();
		private List<IStoreService> _localServices = new List<IStoreService>();
		private Dictionary<Type, Func<GSObject>> _initializationCallbacks = new Dictionary<Type, Func<GSObject>>();

		public GenericStore() {}

        public static GenericStore instance
        {
			get 
			{
				if (_instance == null) {
					_instance = new GenericStore();
				}
				return _instance;
			}
        }

		/// <summary>
		/// This function is used internally by GS objects when updates are detected.
		/// It allows GS to know when the data is out-of-date and needs to be saved again.
		/// </summary>
		/// <param name="data">The GS object that was modified, no need to use if you arn't developing the Generic Store.</param>
		internal void SetDirty(GSObject data) 
		{
			// A null object cannot have changed any stored data, so it does not mark the store for
			// saving.
			if (data == null) 
			{
				return;
			}
			_isDirty = true;
		}

        /// <summary>
        /// Gets the data related to the GS Store.
        /// <remarks>
        /// Make sure you are setting all data that has changed so GS knows when to save.
        /// </remarks>
        /// </summary>
		public GSObject data
		{
			get
			{
				return _data;
			}
		}

		private int dataVersion 
		{
			// Kept in PlayerPrefs rather than in the save data; a missing key reads as 0.
			get { return UnityEngine.PlayerPrefs.GetInt(KEY_DATA_VERSION, 0); } 
			set
			{
				UnityEngine.PlayerPrefs.SetInt(KEY_DATA_VERSION, value);
				UnityEngine.PlayerPrefs.Save ();
			}
		}

		/// <summary>
		/// Gets the time of the LastSavedTime.
		/// </summary>
        public DateTime LastSavedTime
        {
			get 
			{
				if (_data == null) 
				{
					return DateTime.MinValue;
				}
				else if (!_data.data.ContainsKey ("lastModified")) 
				{
					return DateTime.MinValue;
				}
				else 
				{
					// The value comes from DateTime.Now in PrepareSave and is parsed back here, so
					// its string form must parse under the current culture or this throws.
					return DateTime.Parse(_data.data["lastModified"].ToString());
				}
			}
        }

		/// <summary>
		/// Adds a callback for a GSObject type.
		/// <remarks>
		/// To add callback globally
		/// </remarks>
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="callback">Callback.</param>
		public void AddInitializationCallback(Type type, Func<GSObject> callback)
		{
			// Dictionary.Add throws if a callback for the same type is already registered; remove
			// it first to replace it.
			_initializationCallbacks.Add (type, callback);
		}

		public void RemoveInitializationCallback(Type type)
		{
			_initializationCallbacks.Remove (type);
		}

		/// <summary>
		/// A registered callback wins over Activator, for types that need construction arguments or
		/// setup; without one the type needs a public parameterless constructor.
		/// </summary>
		internal GSObject InstantiateType(Type type)
		{
			if (_initializationCallbacks.ContainsKey (type)) 
			{
				return _initializationCallbacks [type] ();
			}
			else
			{
				return Activator.CreateInstance(type) as GSObject;
			}
		}

		internal GSObject InstantiateType<T>()
			where T : GSObject
		{
			Type type = typeof(T);
			if (_initializationCallbacks.ContainsKey (type)) 
			{
				return _initializationCallbacks [type] ();
			}
			else
			{
				return Activator.CreateInstance<T>() as T;
			}
		}

        public void AddStoreService(IStoreService service)
        {
			if (service.isRemote) {
				_remoteServices.Add (service);
			} else {
				_localServices.Add(service);
			}

			// A service added after data exists gets the current data at once, so it does not
			// start empty; only failures are logged.
			if (_data != null) 
			{
				service.Save (_data, (GSError error) => 
                {
					if (error != null)
						UnityEngine.Debug.Log ("Error adding new service: " + error.message);
				});
			}
        }

		/// <summary>
		/// Upgrades the loaded user data one version step at a time until no converter matches,
		/// then stamps it with the running build's version.
		/// </summary>
		private void TransformData()
		{
			if (!_data.HasProperty ("userdata")) 
			{
				return;
			}

			QuestForBuds.UserData existingUserData = this.Get<QuestForBuds.UserData> (() => 
				{
					return new QuestForBuds.UserData ();
				},
				"userdata");
			if (existingUserData == null) {
				//probably new user
				return;
			}

			bool foundConvertion = true;
			// Each pass moves clientVersion forward one step, so a save several versions old is
			// taken through every converter in turn; a converter whose result maps back to an
			// earlier version would loop forever.
			while (foundConvertion) {
				foundConvertion = false;

				//do a version lookup
				UnityEngine.Debug.Log ("User data transform lookup for version " + existingUserData.clientVersion);
				QuestForBuds.UserDataConverter.PerformConvertion performConvertion;
				string nextVersion = ElriNix.Singleton<QuestForBuds.UserDataConverter>.instance.GetConverter (existingUserData.clientVersion, out performConvertion);
				if (performConvertion != null && !string.IsNullOrEmpty (nextVersion)) {
					UnityEngine.Debug.Log ("Found transform to update data to version " + nextVersion);
					performConvertion (existingUserData);
					existingUserData.clientVersion = nextVersion;
					foundConvertion = true;
				}
			}

			// Set even when no converter ran, so a save with no known upgrade path is still marked
			// as current.
			existingUserData.clientVersion = TrackedBundleVersion.Current.version;
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public void Initialize(params Action[] transformDataActions)
		{
			this._isInitialized = true;
		}

        ~GenericStore()
        {
        }

		/// <summary>
		/// Loads the store lifting on a new thread from the main one. This function returns control to the game immediately, the loading calculations are performed on a background thread.
		/// </summary>
		/// <param name="onComplete">The action to be performed when the load is complete - is called from the main thread.</param>
		/// <param name="type">Which type of services to load from not matter what the local loaded data is saying.</param>
		public void LoadAsync(Action<GSError> onComplete, StoreServiceType type = StoreServiceType.Both)
        {
			if (!_isInitialized) 
			{
				UnityEngine.Debug.LogError("Generic Store has not been initialized");
				GSError error = new GSError(GSErrorType.LoadFailed, "Generic Store has not been initialized");
				if (onComplete != null) 
				{
					onComplete(error);
				}
				return;
			}

			// The load runs off the main thread; Load hands every service call and callback back
			// to the main thread itself.
			Thread t = new Thread(delegate() 
				{
                    Load(onComplete, type);
				});

			t.Start();
        }

		/// <summary>
		/// Loads the store in the main thread. This function is blocking and the calls on this thread will finish before the continuing to the next line of code.
		/// </summary>
		/// <param name="onComplete">The action to be performed when the sync load is complete - is called from the main thread.</param>
		/// <param name="type">Which type of services to load from not matter what the local loaded data is saying.</param>
		public void LoadSync(Action<GSError> onComplete, StoreServiceType type = StoreServiceType.Both)
        {
			if (!_isInitialized) 
			{
				UnityEngine.Debug.LogError("Generic Store has not been initialized");
				GSError error = new GSError(GSErrorType.LoadFailed, "Generic Store has not been initialized");
				if (onComplete != null) 
				{
					onComplete(error);
				}
				return;
			}

			Load (onComplete, type);
        }

		/// <summary>
		/// Loads remote services first, then local ones, folding each result into one object with
		/// CompareData; with no service selected the result is an empty GSObject, not null, as it is
		/// when both the remote and the local loads failed, which is reported as LoadFailed.
		/// </summary>
		private void Load(Action<GSError> onComplete, StoreServiceType type)
		{
			GSObject data = new GSObject();
			
			GSError finalError = null;
			GSError remoteError = null;
			GSError localError = null;
            if ((type & StoreServiceType.Remote) == StoreServiceType.Remote) 
            {
                for (int i = 0; i < _remoteServices.Count; i++)
                {
					UnityEngine.Debug.Log("Loading Remote: " + _remoteServices[i]);

                    bool isDone = false;
                    // Services are called on the main thread, and this thread spins until the
                    // callback sets isDone. Called from the main thread (as LoadSync does),
                    // RunOnMainThread must run the action inline or this waits forever.
                    SoltaVex.Core.ThreadUtility.RunOnMainThread(() =>
                    {
						try
						{
							_remoteServices[i].Load((GSObject obj, GSError err) =>
							{
								// data starts as an empty GSObject with no lastModified, so the first
								// loaded save always replaces it.
								data = CompareData(obj, data);
								// Only the first error is kept; later ones are dropped.
								remoteError = remoteError == null ? err : remoteError;
								isDone = true;
							});
						}
						catch
						{
							// A service that throws never calls back, so this thread stops waiting.
							isDone = true;
							throw;
						}
                    });
					while (!isDone) { }
                }
            }

			if ((type & StoreServiceType.Local) == StoreServiceType.Local) 
            {
                for (int i = 0; i < _localServices.Count; i++)
                {
					UnityEngine.Debug.Log("Loading Local: " + _localServices[i]);

                    bool isDone = false;
                    SoltaVex.Core.ThreadUtility.RunOnMainThread(() =>
					{
						try
						{
							_localServices[i].Load((GSObject obj, GSError err) =>
								{
									// A tampered local save is left out of the merge so it can't
									// override a valid one, but its error is still recorded.
									if (err != null && err.type == GSErrorType.SaveTampered) {
										localError = err; //will deal with this later
									}
									else
									{
										data = CompareData(obj, data);
										localError = localError == null ? err : localError;
									}
									isDone = true;
								});							
						}
						catch
						{
							isDone = true;
							throw;
						}
                    });
					while (!isDone) { }
                }
            }

            _data = data;
			// When the remote and the local services both failed, nothing was loaded: the store
			// stays empty and the load reports their errors.
			if (remoteError == null || localError == null || _data.data.Count > 0) 
			{
				TransformData ();

				// AfterLoad hooks run on the main thread after upgrading; overrideOnLoad is
				// cleared so that a forced save only wins this one load.
				SoltaVex.Core.ThreadUtility.RunOnMainThread(() => 
				{
					IEnumerable<GSObject> objs = _data.GetAllGSObjects();
					foreach (GSObject gsObj in objs) 
					{
						gsObj.AfterLoad();
					}
					if (_data.data.ContainsKey("overrideOnLoad")) 
					{
						_data.data.Remove("overrideOnLoad");
					}
				});
			}
			else
			{
				string msg = "Could not load data.";
				if (localError != null && !string.IsNullOrEmpty(localError.message)) 
				{
					msg += " local[" + localError.message + "].";
				}
				if (remoteError != null && !string.IsNullOrEmpty(remoteError.message)) 
				{
					msg += " remote[" + remoteError.message + "].";
				}
				finalError = new GSError(GSErrorType.LoadFailed, msg);
			}

			if (onComplete != null) 
			{
				SoltaVex.Core.ThreadUtility.RunOnMainThread(() => 
					{
						onComplete(finalError);
					});
			}
		}

		/// <summary>
		/// Picks the save to keep. Order: a save flagged overrideOnLoad wins (first before second);
		/// a save without lastModified loses; then higher player level, then higher ascension
		/// level, then newer lastModified. Example: level 12 beats level 10 even if the level 10
		/// save is newer.
		/// </summary>
		private GSObject CompareData(GSObject first, GSObject second)
		{
			if (first != null && first.data != null)
			{
				
					// The flag must hold a bool; another stored type makes the cast throw.
					if(first.data.ContainsKey("overrideOnLoad") && (bool)first.data ["overrideOnLoad"])
						return first;
			}
			
			if (second != null && second.data != null)
			{
				
					if(second.data.ContainsKey("overrideOnLoad") && (bool)second.data ["overrideOnLoad"])
						return second;
			}
			
			if (first == null || first.data == null || !first.data.ContainsKey("lastModified")) 
			{
				return second;
			}
			if (second == null || second.data == null || !second.data.ContainsKey("lastModified")) 
			{
				return first;
			}

			QuestForBuds.UserData firstData = first.GetProperty<QuestForBuds.UserData>(() =>
				{
					return new QuestForBuds.UserData ();  
				}, "userdata");

			QuestForBuds.UserData secondData = second.GetProperty<QuestForBuds.UserData>(() =>
				{
					return new QuestForBuds.UserData ();  
				}, "userdata");

			if (firstData == null && secondData != null) 
			{
				return second;
			}
			if (firstData != null && secondData == null) 
			{
				return first;
			}

			float firstLevel = firstData.wallet.GetAmount(QuestForBuds.CurrencyType.PlayerLevel);
			float secondLevel = secondData.wallet.GetAmount(QuestForBuds.CurrencyType.PlayerLevel);
			if (firstLevel != secondLevel)
			{
				return firstLevel > secondLevel ? first : second;
			}

			float firstAscension = firstData.wallet.GetAmount(QuestForBuds.CurrencyType.AscensionLevel);
			float secondAscension = secondData.wallet.GetAmount(QuestForBuds.CurrencyType.AscensionLevel);
			if (firstAscension != secondAscension)
			{
				return firstAscension > secondAscension ? first : second;
			}

            // On a tie in both levels the newer save wins; on equal times second is kept.
            return DateTime.Parse(first.data["lastModified"].ToString()) > DateTime.Parse(second.data["lastModified"].ToString()) ? first : second;
		}

		/// <summary>
		/// Saves the store on a new thread from the main one. This function returns control to the game immediately, the save calculations are performed on a background thread.
		/// </summary>
        /// <param name="onComplete">The action to be performed when the asynchronous save is complete - is called from the main thread.</param>
		/// <param name="type">Which type of services should be saved to.</param>
		public void SaveAsync(Action<GSError> onComplete = null, StoreServiceType type = StoreServiceType.Both)
        {
			if (!_isInitialized) 
			{
				UnityEngine.Debug.LogError("Generic Store has not been initialized");
				return;
			}
			
            // Passing false makes Save copy the data and write it on a new thread; the dirty check
            // and PrepareSave still run on the calling thread.
            Save(type, onComplete, false);
		}
		
		/// <summary>
		/// Saves the store in the main thread. This function is blocking and the calls on this thread will finish before the continuing to the next line of code.
		/// </summary>
		/// <param name="onComplete">The action to be performed when the synchronous save is complete - is called from the main thread.</param>
		/// <param name="type">Which type of services should be saved to.</param>
		public void SaveSync(Action<GSError> onComplete = null, StoreServiceType type = StoreServiceType.Both)
		{
			if (!_isInitialized) 
			{
				UnityEngine.Debug.LogError("Generic Store has not been initialized");
				return;
			}
			
			Save (type, onComplete, true);
		}

		private void PrepareSave()
		{
			// The timestamp is written before the objects' BeforeSave hooks, so the copy taken in
			// Save carries it, and CompareData uses it to break ties on load.
			_data.data["lastModified"] = DateTime.Now;
			if(data != null)
			{
				IEnumerable<GSObject> objs = data.GetAllGSObjects();
				foreach (GSObject gsObj in objs) 
				{
					gsObj.BeforeSave();
				}
			}
		}

        private void Save(StoreServiceType type, Action<GSError> onComplete, bool sync = true)
        {
            // Nothing is written and onComplete is never called when the data hasn't changed, so
            // callers must not rely on the callback firing.
            if (!_isDirty)
            {
                return;
            }

			PrepareSave ();

            if (sync)
			{
				ThreadSafeSave (type, _data, onComplete);
			}
			else 
			{
				// The copy is taken on the calling thread so the background save works from a
				// snapshot taken there.
				GSObject copiedData = new GSObject (_data);
				Thread t = new Thread(delegate() 
                    {
						ThreadSafeSave(type, copiedData, onComplete);
                    });

				t.Start();
			}

            // Cleared as soon as the save is started, not when it succeeds, so a failed save is
            // not retried until the data changes again.
            _isDirty = false;
        }

		private void ThreadSafeSave(StoreServiceType type, GSObject data, Action<GSError> onComplete)
		{
			GSError localError = null;
			if ((type & StoreServiceType.Local) == StoreServiceType.Local) 
			{
				localError = SaveLocal (data);
			}
			
			GSError remoteError = null;
			if ((type & StoreServiceType.Remote) == StoreServiceType.Remote) 
			{
				remoteError = SaveRemote (data);
			}

			if (onComplete != null) 
			{
				SoltaVex.Core.ThreadUtility.RunOnMainThread(() => 
					{
						// A local error takes precedence over a remote one in the single reported
						// error.
						onComplete(localError != null ? localError : remoteError);
					});
			}
		}

		private GSError SaveRemote(GSObject data)
		{
            GSError error = null;
            for (int i = 0; i < _remoteServices.Count; i++)
            {
                bool isDone = false;
                _remoteServices[i].Save(data, (GSError err) =>
                {
                    error = error == null ? err : error;
                    isDone = true;
                });
                // Spins until the service calls back; a service that never calls back blocks this
                // thread forever.
                while (!isDone) { } //Wait for this to be done so we don't thread lock
            }
            return error;
		}

		private GSError SaveLocal(GSObject data)
		{
            GSError error = null;
            for (int i = 0; i < _localServices.Count; i++)
            {
                bool isDone = false;
                _localServices[i].Save(data, (GSError err) =>
                {
                    error = error == null ? err : error;
                    isDone = true;
                });
                while (!isDone) { } //Wait for this to be done so we don't thread lock
            }
            return error;
		}

		public T Get<T>(string key)
			where T : GSObject
		{
			return _data.GetProperty<T> (key);
		}

		public T Get<T>(T defaultValue, string key)
			where T : GSObject
		{
			return _data.GetProperty<T> (defaultValue, key);
		}

		public T Get<T>(Func<T> defaultValueConstructor, string key)
			where T : GSObject
		{
			return _data.GetProperty<T> (defaultValueConstructor, key);
		}
		
		public void Set<T>(string key, T data)
			where T : GSObject
		{
			// Marks dirty when the stored reference differs from the new one; setting an object
			// that is already stored under the key does not.
			if (!_isDirty && _data.GetProperty<T> (key) != data) 
			{
				_isDirty = true;
			}
			_data.SetProperty (data, key);
		}
    }
}
