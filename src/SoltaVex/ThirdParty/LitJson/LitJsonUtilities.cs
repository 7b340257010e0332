/*
 * Compares two JSON texts and builds a JSON object holding only the keys of the new text that are
 * missing from the old one or whose value differs. Values are compared by their serialized text,
 * and the comparison recurses only into keys that hold objects on both sides. Any other changed
 * value is copied whole. Two attributes are also declared: one carries a set of member names on a
 * class or struct, and the other marks a field or property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace SoltaVex.ThirdParty.LitJson
{
	public static class LitJsonUtilities
	{
		/// <summary>
		/// Returns a JSON string representing the new values as compared to the old JSON. Note, there is no
		/// way currently to record keys being removed as part of the resulting JSON string.
		/// </summary>
		public static string JsonDiffMinimal(string oldJson, string newJson)
		{
			JsonData oldData = JsonMapper.ToObject(oldJson);
			JsonData newData = JsonMapper.ToObject(newJson);

			Debug.Log(oldJson);
			Debug.Log(newJson);
			
			return GetNewOrModifiedKeys(oldData, newData).ToJson();
		}
		
		public static JsonData GetNewOrModifiedKeys(JsonData oldJson, JsonData newJson)
		{
			JsonData jsonDiff = new JsonData();
			
			// Only the new document's keys are visited, so a key removed from the old document
			// never shows up. For example, old {"a":1,"b":{"c":2,"d":3}} against new
			// {"a":1,"b":{"c":2,"d":4}} gives {"b":{"d":4}}.
			foreach(string key in newJson.Keys)	{
				// Short-circuiting matters here: the old value is only indexed once the key is
				// known to exist there.
				if ( (!oldJson.Keys.Contains(key)) ||
					 (oldJson[key].ToJson() != newJson[key].ToJson()) )
				{
					switch(newJson[key].GetJsonType())
					{
						case JsonType.Array:
						{
							// Arrays are copied whole by round-tripping them through text, so one
							// changed element resends the entire array.
							jsonDiff[key] = JsonMapper.ToObject(newJson[key].ToJson());
							break;
						}
						case JsonType.Boolean:
						{
							jsonDiff[key] = new JsonData(newJson[key].GetBoolean());
							break;	
						}
						case JsonType.Natural:
						{
							jsonDiff[key] = new JsonData(newJson[key].GetNatural());
							break;	
						}
						case JsonType.None:
						{
							jsonDiff[key] = new JsonData();
							break;	
						}
						case JsonType.Object:
						{
							// A nested diff is only possible when the old value is also an object.
							// If the old value is missing or of another type, the new object is
							// copied in full.
							if (oldJson.Keys.Contains(key) && oldJson[key].GetJsonType() == JsonType.Object)
								jsonDiff[key] = GetNewOrModifiedKeys(oldJson[key], newJson[key]);
							else
								jsonDiff[key] = JsonMapper.ToObject(newJson[key].ToJson());
							break;	
						}
						case JsonType.Real:
						{
							jsonDiff[key] = new JsonData(newJson[key].GetReal());
							break;	
						}
						case JsonType.String:
						{
							jsonDiff[key] = new JsonData(newJson[key].GetString());
							break;	
						}
						default:
						{
							// Any JSON type not listed above aborts the whole diff rather than
							// skipping the key.
							throw new System.NotSupportedException("Json Type: " + newJson[key].GetJsonType() + " was unsupported");
						}
					}
				}
			}
			
			return jsonDiff;
		}
	}
	
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
	public class JsonIgnoreMember : Attribute {

		/// <summary>
		/// The cast selects the collection overload so the params array is forwarded instead of
		/// calling this constructor again.
		/// </summary>
		public JsonIgnoreMember(params string[] members) : this((ICollection<string>)members)
		{
		}

		public JsonIgnoreMember(ICollection<string> members)
		{
			// Copying into a set collapses duplicate names.
			Members = new HashSet<string>(members);	
		}
		
		public HashSet<string> Members
		{
			get;
			private set;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field )]
	public class JsonInclude : Attribute {

		public JsonInclude()
		{
		}
	}
}
