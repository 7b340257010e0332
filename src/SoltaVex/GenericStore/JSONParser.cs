/*
 * Converts a tree of GSObjects into nested string-keyed dictionaries, and converts parsed JsonData
 * back into GSObjects. When writing, each GSObject is tagged with its assembly-qualified type
 * under "~type" and a fresh "~guid", and any later encounter of the same instance is written as a
 * "~refGuid" entry; enums, DateTime values and nulls get marker objects of their own. Reading
 * takes two passes: Deserialize builds every object and queues each member value as a
 * PropertyAssignment, and RootDeserialize applies the queue once all guids are known. Each Root
 * method resets the fields its pass uses, so one instance can serve only one call at a time.
 */
namespace SoltaVex.GenericStore
{
    using SoltaVex.ThirdParty.LitJson;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using UnityEngine;

    public class JSONParser : IParser
    {
		/// <summary>
		/// Member writes gathered during a read; a child's entries are queued before its parent's
		/// because Deserialize decodes a value before it queues it.
		/// </summary>
		private List<PropertyAssignment> _propertiesToSet;
		private Dictionary<string, GSObject> _deserializingObjectReferences;
		/// <summary>
		/// Maps each GSObject already written to its guid, using the dictionary's default equality,
		/// so a repeated instance is written in full once and referenced afterwards.
		/// </summary>
		private Dictionary<GSObject, string> _serializingObjectReferences;
		public JSONParser () {}

		/// <summary>
		/// The argument must be a JsonData, because it is cast with as and then read directly; the
		/// result is null unless the root carries a "~type" marker.
		/// </summary>
		public GSObject RootDeserialize<T>(T data) 
		{
			_propertiesToSet = new List<PropertyAssignment>();
			_deserializingObjectReferences = new Dictionary<string, GSObject>();

			GSObject gsObject = Deserialize(data as JsonData).value as GSObject;

			// The writes are applied only after the whole tree is built, so a "~refGuid" may point
			// to an object that appears later in the input; a guid with no matching object throws
			// KeyNotFoundException.
			foreach(PropertyAssignment propassign in _propertiesToSet)
			{
				propassign.Assign(this);
			}

			return gsObject;
		}

		private ReferenceOrValue Deserialize(JsonData data)
		{
			// Marker keys are tested in a fixed order: "~dateTicks", "~null", "~type", "~refGuid",
			// then "~enum" with "~enumValue". An object such as {"~null": false} matches none of
			// them and becomes a plain dictionary.
			if (data.IsObject) 
            {
                System.Collections.IDictionary dataDict = data as System.Collections.IDictionary;
				if (dataDict != null) 
				{
					if(dataDict.Contains("~dateTicks"))
					{
						return new ReferenceOrValue { value = new DateTime((long)(dataDict["~dateTicks"] as JsonData)) };
					}
					if(dataDict.Contains("~null") && (bool)(dataDict["~null"] as JsonData))
					{
						return new ReferenceOrValue { value = null };
					}
					if(dataDict.Contains("~type"))
					{
						string dataType = (string)(dataDict["~type"] as JsonData);
						// Reads back the assembly-qualified name written by SerializeGSObject; a
						// name that does not resolve, or that resolves to a type outside GSObject,
						// stops the load with an exception.
						Type type = Type.GetType(dataType);
						if (type == null || !typeof(GSObject).IsAssignableFrom (type)) 
						{
							throw new InvalidOperationException ("Unsupported stored type: " + dataType);
						}

						// Goes through GenericStore.InstantiateType, so a callback registered
						// there for this type takes the place of the parameterless constructor.
						object obj = GenericStore.instance.InstantiateType(type);
						// A guid seen twice makes Dictionary.Add throw ArgumentException.
						_deserializingObjectReferences.Add ((string)(dataDict ["~guid"] as JsonData), obj as GSObject);

						// Nothing is set on the new object here; each key is queued, with its
						// value already decoded, for the second pass.
						foreach (string key in dataDict.Keys) 
						{
							if (key == "~type" || key == "~refGuid" || key == "~guid") 
							{
								continue;
							}

							ReferenceOrValue val = Deserialize (dataDict [key] as JsonData);

							PropertyAssignment propertyAssignment = new PropertyAssignment ();
							propertyAssignment.propertyOrField = key;
							propertyAssignment.target = obj;
							propertyAssignment.value = val;
							_propertiesToSet.Add (propertyAssignment);
						}

						return new ReferenceOrValue { value = obj };
					}
					else if(dataDict.Contains("~refGuid"))
					{
						// Only the guid is kept; Assign swaps in the object, which by then exists
						// wherever it sits in the input.
						return new ReferenceOrValue{ referenceGuid = (string)(dataDict["~refGuid"] as JsonData) };
					}
					else if (dataDict.Contains ("~enum") && dataDict.Contains ("~enumValue"))
					{
						Type enumType = Type.GetType ((string)(dataDict ["~enum"] as JsonData));
						string enumValue = (string)(dataDict ["~enumValue"] as JsonData);
	                    return new ReferenceOrValue { value = Enum.Parse (enumType, enumValue) };
					}
					else
					{
						// Objects without marker keys decode to a dictionary whose entries are
						// filled in with the queued assignments.
						Dictionary<string, object> plainDict = new Dictionary<string, object>();
						foreach (string key in dataDict.Keys)
						{
							PropertyAssignment propertyAssignment = new PropertyAssignment ();
							propertyAssignment.propertyOrField = key;
							propertyAssignment.target = plainDict;
							propertyAssignment.value = Deserialize (dataDict [key] as JsonData);
							_propertiesToSet.Add (propertyAssignment);
						}
						return new ReferenceOrValue { value = plainDict };
					}
				}
			}

			// Array elements stay wrapped, so references inside them are resolved in Assign;
			// Assign unwraps only this outer level.
			if (data.IsArray)
			{
				List<ReferenceOrValue> references = new List<ReferenceOrValue>();
				foreach(JsonData subData in data as System.Collections.IList)
				{
					references.Add(Deserialize(subData));
				}
				return new ReferenceOrValue { value = references };
			}
			else if (data.IsBoolean)
			{
				return new ReferenceOrValue { value = (bool)data };
			}
			else if (data.IsReal)
			{
				// Reals are tested before naturals, so 3.5 decodes to a double and 3 decodes to a
				// long.
				return new ReferenceOrValue { value = (double)data };
			}
			else if (data.IsNatural)
			{
				return new ReferenceOrValue { value = (long)data };
			}
			else if (data.IsString)
			{
				return new ReferenceOrValue { value = (string)data };
			}

			return new ReferenceOrValue { value = null };
		}

		/// <summary>
		/// Starts with an empty reference map, so guids match only within one export, and the same
		/// object gets a new guid on each save.
		/// </summary>
		public Dictionary<string, object> RootSerialize(GSObject gsObject)
		{
			_serializingObjectReferences = new Dictionary<GSObject, string>();
			return SerializeGSObject(gsObject);
		}

        private Dictionary<string, object> SerializeGSObject(GSObject gsObject)
        {
            if (_serializingObjectReferences.ContainsKey(gsObject))
			{
				Dictionary<string, object> refDict = new Dictionary<string, object>();
				refDict.Add("~refGuid", _serializingObjectReferences[gsObject]);
				return refDict;
			}

			Dictionary<string, object> objDict = new Dictionary<string, object>(); 
			
			string newGuid = System.Guid.NewGuid().ToString();
            objDict["~type"] = gsObject.GetType().AssemblyQualifiedName;
            objDict["~guid"] = newGuid;

            // The object is registered before its data is written, so an object that reaches
            // itself through its own data ends in a "~refGuid" instead of recursing forever.
            _serializingObjectReferences.Add(gsObject, newGuid);

            Dictionary<string, object> objData = Serialize(gsObject.data);
			foreach (KeyValuePair<string, object> kvp in objData) 
			{
				objDict[kvp.Key] = kvp.Value;
			}

			return objDict;
		}

		/// <summary>
		/// Handles values that are neither GSObjects nor dictionaries. It collects public fields
		/// without [NonSerialized] and any field marked [SerializeField], and takes their values as
		/// they are. Properties are not read, and the result carries no "~type", so it reads back
		/// as a plain dictionary.
		/// </summary>
		private Dictionary<string, object> SerializeObject(object obj)
		{
			Dictionary<string, object> objDict = new Dictionary<string, object>(); 
			
			Type type = obj.GetType();
			IEnumerable<FieldInfo> fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(field => {return (field.IsPublic && (Attribute.GetCustomAttribute(field, typeof(NonSerializedAttribute)) == null))
							|| Attribute.GetCustomAttribute(field, typeof(SerializeField)) != null;});
			foreach(FieldInfo field in fields)
			{
				objDict[field.Name] = field.GetValue(obj);
			}

			return objDict;
		}

		protected Dictionary<string, object> Serialize(Dictionary<string, object> data)
		{
			Dictionary<string, object> serialized = new Dictionary<string, object>();
			
			object value;

			List<string> keys = data.Keys.ToList();
			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				if (string.IsNullOrEmpty(key))
				{
					continue;
				}
				if (data.TryGetValue(key, out value))
				{
					// Lists are tested first. Inside a list, value-type items, enums and DateTime
					// included, are stored as they are rather than given the markers used for
					// values under a key.
					if (value is System.Collections.IList)
					{
						List<object> serializedItems = new List<object>();

						System.Collections.IList list = (System.Collections.IList)value;
						for (int j = 0; j < list.Count; j++)
						{
							object item = list[j];
							if (item is Dictionary<string, object>)
							{
								serializedItems.Add(Serialize(item as Dictionary<string, object>));
							}
                            else if (item is GSObject)
							{
								serializedItems.Add(SerializeGSObject(item as GSObject));
							}
							else if (item == null) 
							{
								serializedItems.Add(new Dictionary<string, object> { {"~null", true} });
							}
							else if (item is ValueType || item is string)
							{
								serializedItems.Add(item);
							}
							else
							{
								serializedItems.Add(SerializeObject(item));
							}
						}
						serialized[key] = serializedItems;
					}
					else if (value is Dictionary<string, object>)
					{
						serialized[key] = Serialize(value as Dictionary<string, object>);
					}
					else if (value is GSObject)
					{
						serialized[key] = SerializeGSObject(value as GSObject);
					}
					else if (value is Enum)
					{
						// Stored by name; for a value with no single named member, such as a
						// combination of flags, Enum.GetName gives null.
						serialized[key] = new Dictionary<string, object> { {"~enum", value.GetType().AssemblyQualifiedName}, {"~enumValue", Enum.GetName(value.GetType(), value)} } ;
					}
					else if (value is DateTime)
					{
						serialized[key] = new Dictionary<string, object> { {"~dateTicks", ((DateTime)value).Ticks }} ;
					}
					else if (value == null) 
					{
						serialized[key] = new Dictionary<string, object> { {"~null", true} };
					}
					else if (value.GetType().IsPrimitive || value is string)
					{
						serialized[key] = value;
					}
					else
					{
						serialized[key] = SerializeObject(value);
					}
				}
			}
			
			return serialized;
		}

		/// <summary>
		/// Holds either a decoded value or, when referenceGuid is set, a guid that is looked up
		/// when the writes are applied.
		/// </summary>
		private class ReferenceOrValue
		{
			public object value;
			public string referenceGuid;
		}

		/// <summary>
		/// One deferred write of a decoded value into a member of a GSObject, an entry of a plain
		/// dictionary, or a public field or property of any other target.
		/// </summary>
		private class PropertyAssignment
		{
			public object target;
			public string propertyOrField;
			public ReferenceOrValue value;

			public void Assign(JSONParser parser)
			{
				GSObject gsTarget = target as GSObject;
				
				object actualValue = value.referenceGuid != null ? parser._deserializingObjectReferences[value.referenceGuid] : value.value;

				if (gsTarget != null)
				{ 
					if (actualValue is List<ReferenceOrValue>)
					{
						List<object> actualValues = new List<object>();
						foreach (ReferenceOrValue val in actualValue as List<ReferenceOrValue>)
						{
							actualValues.Add(val.referenceGuid != null ? parser._deserializingObjectReferences[val.referenceGuid] : val.value);
						}
						gsTarget.SetListProperty(actualValues, propertyOrField);
					}
					else
					{
						gsTarget.SetProperty<object>(actualValue, propertyOrField);
					}
				}
				else if (target is Dictionary<string, object>)
				{
					if (actualValue is List<ReferenceOrValue>)
					{
						List<object> actualValues = new List<object>();
						foreach (ReferenceOrValue val in actualValue as List<ReferenceOrValue>)
						{
							actualValues.Add(val.referenceGuid != null ? parser._deserializingObjectReferences[val.referenceGuid] : val.value);
						}
						actualValue = actualValues;
					}
					(target as Dictionary<string, object>)[propertyOrField] = actualValue;
				}
				else
				{
					Type targetType = target.GetType();
					FieldInfo field = targetType.GetField(propertyOrField);
					PropertyInfo property = targetType.GetProperty(propertyOrField);
					// For a list-typed member, a new list of the member's own type is built and
					// filled with the resolved elements. This expects the decoded value to be a
					// List<ReferenceOrValue> and the member type to have a parameterless
					// constructor.
					if ((field != null && typeof(System.Collections.IList).IsAssignableFrom(field.FieldType))
						|| (property != null && typeof(System.Collections.IList).IsAssignableFrom(property.PropertyType)))
					{
						System.Collections.IList newList = Activator.CreateInstance(field != null ? field.FieldType : property.PropertyType) as System.Collections.IList;
						foreach(ReferenceOrValue item in actualValue as List<ReferenceOrValue>)
						{
							newList.Add(item.referenceGuid != null ? parser._deserializingObjectReferences[item.referenceGuid] : item.value);
						}
						actualValue = newList;
					}
					// When a field and a property share the name, both are set.
					if (field != null)
					{
						field.SetValue(target, actualValue);
					}
					if(property != null)
					{
						property.SetValue(target, actualValue, null);
					}
				}
			}
		}
	}
}
