/*
 * Keeps one save object of type T on a singleton prefab and stores it in a ".sav" file under
 * Unity's persistent data path, while subclasses decide the byte format through Serialize and
 * Deserialize. Awake builds the path and loads the file when _loadOnAwake is set. Load, Save and
 * Delete each build the path first if it is still empty, so they also work when called before
 * Awake.
 */
using System;
using System.IO;
using SoltaVex.ThirdParty.LitJson;
using UnityEngine;
namespace ElriNix
{
	public abstract class EtGameSaveBase<T> : EtSingletonPrefab<EtGameSaveBase<T>> where T : new()
	{
		[SerializeField]
		protected string _saveName;
		[SerializeField]
		protected bool _loadOnAwake = true;
		protected string _path;
		[SerializeField]
		protected T _gameSave = default(T);
		public T GameSave
		{
			get
			{
				return this._gameSave;
			}
		}
		public bool Exist
		{
			get
			{
				return File.Exists(this._path);
			}
		}
		protected override void Awake()
		{
			base.Awake();
			this.BuildPath();
			if (this._loadOnAwake)
			{
				this.Load();
			}
		}
		protected virtual void BuildPath()
		{
			this._path = Application.persistentDataPath + "/" + this._saveName + ".sav";
		}
		public virtual void Load()
		{
			if (string.IsNullOrEmpty(this._path))
			{
				this.BuildPath();
			}
			if (!this.Exist)
			{
				// A missing file is never read; Save creates it from a fresh InitGameSave object,
				// so the first Load ends with a new T rather than default(T).
				this.Save();
				return;
			}
			using (FileStream fileStream = File.OpenRead(this._path))
			{
				this._gameSave = this.Deserialize(fileStream);
			}
		}
		public virtual void Save()
		{
			if (string.IsNullOrEmpty(this._path))
			{
				this.BuildPath();
			}
			// When a file already exists, Save writes whatever is in memory and does not create a
			// new object.
			if (!this.Exist)
			{
				this.InitGameSave();
			}
			// FileMode.Create truncates an existing file, so a shorter save leaves no old trailing
			// bytes.
			using (FileStream fileStream = File.Open(this._path, FileMode.Create))
			{
				this.Serialize(fileStream);
			}
		}
		public virtual void Reset()
		{
			this.Delete();
			// Delete has just removed the file, so this Save starts again from a new InitGameSave
			// object.
			this.Save();
		}
		public virtual void Delete()
		{
			if (string.IsNullOrEmpty(this._path))
			{
				this.BuildPath();
			}
			if (this.Exist)
			{
				File.Delete(this._path);
				this._gameSave = default(T);
			}
		}
		protected abstract void Serialize(FileStream pStream);
		protected abstract T Deserialize(FileStream pStream);
		protected virtual void InitGameSave()
		{
			this._gameSave = Activator.CreateInstance<T>();
		}
	}
}
