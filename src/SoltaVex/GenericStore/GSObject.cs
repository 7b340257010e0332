/*
 * Holds one node of a key-value save tree: properties live in a string-keyed dictionary, list
 * properties are lists of objects, and child GSObjects may sit in values or inside those lists.
 * Reads that take a default store that default when the key is missing. SetProperty marks the
 * object dirty on GenericStore when a value is new or changed. Once ListPropertyContains asks for
 * a list, a HashSet mirrors it, and each list mutator keeps that set in step. ExportForStorage and
 * BuildFromStorage convert the tree to and from JSON through JSONParser, with the userdata section
 * optionally encrypted by player ID and signed with an HMAC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SoltaVex.Core;
using SoltaVex.ThirdParty.LitJson;
namespace SoltaVex.GenericStore
{
	public class GSObject
	{
		private Dictionary<string, object> _data;
		/// <summary>
		/// Visited mark for BuildGSObjectsList; GetAllGSObjects clears it on each collected node so
		/// the next search starts clean.
		/// </summary>
		private bool _evaluatedForSearch;
		/// <summary>
		/// Membership sets, one per list property, created only by ListPropertyContains; a missing
		/// entry means there is no set to keep in step.
		/// </summary>
		private Dictionary<string, HashSet<object>> _listPropertyLookup = new Dictionary<string, HashSet<object>>();
		public Dictionary<string, object> data
		{
			get
			{
				return this._data;
			}
			set
			{
				this._data = value;
			}
		}
		public GSObject()
		{
			this.data = new Dictionary<string, object>();
		}
		public GSObject(GSObject objectToClone)
		{
			if (objectToClone == null)
			{
				this.data = new Dictionary<string, object>();
				return;
			}
			// Shallow copy: the new dictionary holds the same list and child references, and the
			// membership sets are not copied.
			this.data = new Dictionary<string, object>(objectToClone.data);
		}
		internal void SetListProperty(List<object> value, string listProperty)
		{
			// The caller's list instance becomes the stored value; an existing membership set is
			// rebuilt from it.
			this.data[listProperty] = value;
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, false);
			if (hashSetForProperty != null)
			{
				hashSetForProperty.Clear();
				foreach (object item in value)
				{
					hashSetForProperty.Add(item);
				}
			}
		}
		public void ClearListProperty(string listProperty)
		{
			List<object> list;
			if (this.data.ContainsKey(listProperty))
			{
				list = (this.data[listProperty] as List<object>);
			}
			else
			{
				list = new List<object>();
				this.data[listProperty] = list;
			}
			// Clears the stored list in place, so anything else holding that list sees it empty
			// too; a missing property is created as an empty list.
			list.Clear();
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, false);
			if (hashSetForProperty != null)
			{
				hashSetForProperty.Clear();
			}
		}
		public void AddItemToListProperty<T>(T item, string listProperty)
		{
			List<object> list;
			if (this.data.ContainsKey(listProperty))
			{
				list = (this.data[listProperty] as List<object>);
			}
			else
			{
				list = new List<object>();
				this.data[listProperty] = list;
			}
			list.Add(item);
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, false);
			if (hashSetForProperty != null)
			{
				hashSetForProperty.Add(item);
			}
		}
		public void RemoveItemFromListProperty<T>(T item, string listProperty)
		{
			// The property must already exist here, unlike in the add and clear methods.
			List<object> list = this.data[listProperty] as List<object>;
			list.Remove(item);
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, false);
			// List.Remove drops only the first match, so the item leaves the set only when no copy
			// remains, e.g. [a, a] keeps a after one removal.
			if (hashSetForProperty != null && !list.Contains(item))
			{
				hashSetForProperty.Remove(item);
			}
		}
		public List<T> GetListProperty<T>(string listProperty)
		{
			// Returns a new list, so changes to it are not stored until written back, as
			// SetListPropertyItem does.
			return this.GetEnumerableForListProperty<T>(listProperty).Cast<T>().ToList<T>();
		}
		public void SetListProperty<T>(string listProperty, List<T> list)
		{
			// Stores a fresh object list, so the caller's list and the stored list stay separate.
			this.data[listProperty] = list.Cast<object>().ToList();
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, false);
			if (hashSetForProperty != null)
			{
				hashSetForProperty.Clear();
				foreach (T item in list)
				{
					hashSetForProperty.Add(item);
				}
			}
		}
		public void SetListPropertyItem<T>(string listProperty, int index, T value)
		{
			// Copies the list, replaces one entry and writes the whole list back, which also
			// rebuilds any membership set; index must be in range.
			List<T> items = this.GetListProperty<T>(listProperty);
			items[index] = value;
			this.SetListProperty<T>(listProperty, items);
		}
		public IEnumerable<T> GetEnumerableForListProperty<T>(string listProperty)
		{
			object storedList;
			if (this.data.ContainsKey(listProperty))
			{
				storedList = this.data[listProperty];
			}
			else
			{
				storedList = new List<object>();
				this.data[listProperty] = storedList;
			}
			// As an iterator, this creates a missing property only when enumeration starts, not
			// when the method is called.
			IEnumerator enumerator = ((IEnumerable)storedList).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					object item = enumerator.Current;
					// Value-type entries are converted to T, e.g. a stored long read as int.
					// Reference entries not assignable to T are skipped, so the result can be
					// shorter than the list.
					if (item.GetType().IsValueType)
					{
						yield return (T)Convert.ChangeType(item, typeof(T));
					}
					else
					{
						if (typeof(T).IsAssignableFrom(item.GetType()))
						{
							yield return (T)item;
						}
					}
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		private HashSet<object> GetHashSetForProperty(string listProperty, bool create)
		{
			if (!this._listPropertyLookup.ContainsKey(listProperty))
			{
				if (create)
				{
					object storedList;
					if (this.data.ContainsKey(listProperty))
					{
						storedList = this.data[listProperty];
					}
					else
					{
						storedList = new List<object>();
						this.data[listProperty] = storedList;
					}
					// The new set starts from the list's current contents, so later mutators only
					// need to apply changes.
					this._listPropertyLookup.Add(listProperty, new HashSet<object>(storedList as List<object>));
				}
				else
				{
					return null;
				}
			}
			return this._listPropertyLookup[listProperty];
		}
		public bool ListPropertyContains<T>(T value, string listProperty)
		{
			HashSet<object> hashSetForProperty = this.GetHashSetForProperty(listProperty, true);
			// Uses default object equality, so a boxed int 1 does not match a stored boxed long 1.
			return hashSetForProperty.Contains(value);
		}
		public bool HasProperty(string key)
		{
			return this.data.ContainsKey(key);
		}
		public T GetProperty<T>(string key)
		{
			if (this.data.ContainsKey(key))
			{
				// Convert.ChangeType lets a number stored as another numeric type come back as T;
				// a value that cannot be converted throws.
				return (T)Convert.ChangeType(this.data[key], typeof(T));
			}
			// The missing key is stored as default(T), which also marks the object dirty.
			this.SetProperty<T>(default(T), key);
			return default(T);
		}
		public T GetProperty<T>(Func<T> defaultValueConstructor, string key)
		{
			if (this.data.ContainsKey(key))
			{
				return (T)Convert.ChangeType(this.data[key], typeof(T));
			}
			T defaultValue = defaultValueConstructor();
			this.SetProperty<T>(defaultValue, key);
			return defaultValue;
		}
		public T GetProperty<T>(T defaultValue, string key)
		{
			if (this.data.ContainsKey(key))
			{
				return (T)Convert.ChangeType(this.data[key], typeof(T));
			}
			this.SetProperty<T>(defaultValue, key);
			return defaultValue;
		}
		public bool SetProperty<T>(T value, string key)
		{
			bool markedDirty = false;
			// Compares after converting the stored value to T, so a stored long 5 set again as int
			// 5 counts as unchanged; the value is written either way.
			if (!this.data.ContainsKey(key) || !EqualityComparer<T>.Default.Equals((T)Convert.ChangeType(this.data[key], typeof(T)), value))
			{
				GenericStore.instance.SetDirty(this);
				markedDirty = true;
			}
			this.data[key] = value;
			return markedDirty;
		}
		public void RemoveProperty(string key)
		{
			if (this.data.ContainsKey(key))
			{
				this.data.Remove(key);
			}
		}
		public IEnumerable<GSObject> GetAllGSObjects()
		{
			IEnumerable<GSObject> allObjects = Enumerable.Empty<GSObject>();
			this.BuildGSObjectsList(ref allObjects);
			foreach (GSObject gsObject in allObjects)
			{
				// The walk has finished before this loop runs, so clearing the marks cannot cause
				// revisits; the sequence lists each reachable node once, parents before children.
				gsObject._evaluatedForSearch = false;
			}
			return allObjects;
		}
		private void BuildGSObjectsList(ref IEnumerable<GSObject> allGSObjects)
		{
			this._evaluatedForSearch = true;
			allGSObjects = allGSObjects.Concat(Enumerable.Repeat<GSObject>(this, 1));
			// Looks one level into lists: direct values plus items of List<object> values, so a
			// GSObject inside a list of lists is not found.
			IEnumerable<object> values = this.data.Values.Select((object value) => value).Concat(from value in this.data.Values
			where value is List<object>
			select value as List<object> into list
			from value in list
			select value);
			IEnumerable<GSObject> childObjects = from value in values
			where value is GSObject
			select value as GSObject;
			foreach (GSObject child in childObjects)
			{
				// Checked for each child at loop time, so a node reached by two paths, or through
				// a cycle back to an ancestor, is added only once.
				if (!child._evaluatedForSearch)
				{
					child.BuildGSObjectsList(ref allGSObjects);
				}
			}
		}
		public string ExportForStorage(bool useEncryption = true)
		{
			// Serialized through JSONParser, then parsed again into JsonData so the userdata field
			// can be swapped.
			string json = JsonMapper.ToJson(new JSONParser().RootSerialize(this));
			JsonData jsonData = JsonMapper.ToObject(json);
			if (useEncryption)
			{
				// userdata becomes an encrypted string keyed by the player ID, and signature is an
				// HMAC of that string, checked on load before decrypting.
				string userData = jsonData["userdata"].ToJson();
				userData = StringCipher.Encrypt(userData, PlayerID.GetPlayerID());
				jsonData["userdata"].SetString(userData);
				jsonData["signature"] = new JsonData(GSObject.ComputeHash(userData));
			}
			return jsonData.ToJson();
		}
		public static KeyValuePair<GSObject, GSError> BuildFromStorage(string storageContent)
		{
			GSObject loaded = null;
			GSError error = null;
			try
			{
				JsonData jsonData = JsonMapper.ToObject(storageContent);
				// Content without a userdata key gives a null object and a null error.
				if (jsonData.Keys.Contains("userdata"))
				{
					JsonData userData = jsonData["userdata"];
					// A string userdata is the encrypted form; any other JSON value is loaded as
					// plain data without a signature check.
					if (userData.IsString)
					{
						string encryptedUserData = userData.GetString();
						string computedSignature = GSObject.ComputeHash(encryptedUserData);
						string storedSignature = jsonData["signature"].GetString();
						// A signature mismatch returns SaveTampered without decrypting anything.
						if (computedSignature.CompareTo(storedSignature) != 0)
						{
							loaded = null;
							error = new GSError(GSErrorType.SaveTampered, "Storage has been tampered with.");
						}
						else
						{
							jsonData["userdata"] = JsonMapper.ToObject(StringCipher.Decrypt(encryptedUserData, PlayerID.GetPlayerID()));
							loaded = new JSONParser().RootDeserialize<JsonData>(jsonData);
						}
					}
					else
					{
						loaded = new JSONParser().RootDeserialize<JsonData>(jsonData);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception while parsing, checking or decrypting becomes LoadFailed with the
				// exception's message.
				error = new GSError(GSErrorType.LoadFailed, "Could not load storage: " + ex.Message);
			}
			return new KeyValuePair<GSObject, GSError>(loaded, error);
		}
		/// <summary>
		/// HMAC-SHA1 of the value's ASCII bytes under a fixed key, returned as Base64; non-ASCII
		/// characters become '?' before hashing.
		/// </summary>
		private static string ComputeHash(string value)
		{
			ASCIIEncoding ascii = new ASCIIEncoding();
			byte[] keyBytes = ascii.GetBytes("STORAGE_SIGNATURE_KEY_PLACEHOLDER");
			byte[] valueBytes = ascii.GetBytes(value);
			using (HMACSHA1 hmac = new HMACSHA1(keyBytes))
			{
				return Convert.ToBase64String(hmac.ComputeHash(valueBytes));
			}
		}
		/// <summary>
		/// Empty hooks for subclasses; nothing in this class calls them.
		/// </summary>
		public virtual void AfterLoad()
		{
		}
		public virtual void BeforeSave()
		{
		}
	}
}
