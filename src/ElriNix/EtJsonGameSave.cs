/*
 * Stores the save as plain JSON through Unity's JsonUtility, writing the whole object as one
 * string and reading the whole file back before parsing it.
 */
using System.IO;
using UnityEngine;
namespace ElriNix
{
	public abstract class EtJsonGameSave<T> : EtGameSaveBase<T> where T : new()
	{
		protected override void Serialize(FileStream pStream)
		{
			string value = JsonUtility.ToJson(this._gameSave);
			// Disposing the writer also closes the file stream, which the caller's using block
			// then disposes again.
			using (StreamWriter streamWriter = new StreamWriter(pStream))
			{
				streamWriter.Write(value);
			}
		}
		protected override T Deserialize(FileStream pStream)
		{
			string text = null;
			using (StreamReader streamReader = new StreamReader(pStream))
			{
				text = streamReader.ReadToEnd();
			}
			return JsonUtility.FromJson<T>(text);
		}
	}
}
