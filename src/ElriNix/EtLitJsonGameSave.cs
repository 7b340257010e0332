/*
 * Stores the save as JSON through LitJson, building the whole text in memory before writing it and
 * reading the whole file before parsing it. Writer and reader both have TypeHinting turned on, so
 * files are written and read with the same setting.
 */
using System.IO;
using SoltaVex.ThirdParty.LitJson;
using UnityEngine;
namespace ElriNix
{
	public abstract class EtLitJsonGameSave<T> : EtGameSaveBase<T> where T : new()
	{
		protected override void Serialize(FileStream pStream)
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.TypeHinting = true;
			JsonMapper.ToJson(base.GameSave, jsonWriter);
			string value = jsonWriter.ToString();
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
			return JsonMapper.ToObject<T>(new JsonReader(text)
			{
				TypeHinting = true
			});
		}
	}
}
