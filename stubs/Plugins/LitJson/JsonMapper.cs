// Stand-in for the Unity fork of LitJSON's JsonMapper (namespace SoltaVex.ThirdParty.LitJson): maps objects,
// dictionaries, lists and JsonData to JSON text and back. The LitJson package's JsonWriter and JsonReader
// write and tokenize the text; doubles are written with a decimal point so they read back as Real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Token = global::LitJson.JsonToken;

namespace SoltaVex.ThirdParty.LitJson
{
    public class JsonMapper
    {
        const string HintTypeName = "__type";

        #region Writing
        public static string ToJson(object obj)
        {
            var writer = new JsonWriter();
            ToJson(obj, writer);
            return writer.ToString();
        }

        public static void ToJson(object obj, JsonWriter writer)
        {
            WriteValue(obj, writer, writer.TypeHinting);
        }

        internal static void WriteValue(object obj, JsonWriter jsonWriter, bool hint)
        {
            var w = jsonWriter.writer;
            var data = obj as JsonData;
            if (data != null)
            {
                switch (data.GetJsonType())
                {
                    case JsonType.Object:
                        w.WriteObjectStart();
                        foreach (var key in data.Keys) { w.WritePropertyName(key); WriteValue(data[key], jsonWriter, hint); }
                        w.WriteObjectEnd();
                        return;
                    case JsonType.Array:
                        w.WriteArrayStart();
                        for (int i = 0; i < data.Count; i++) WriteValue(data[i], jsonWriter, hint);
                        w.WriteArrayEnd();
                        return;
                    default:
                        obj = data.Value;
                        break;
                }
            }

            if (obj == null) { w.Write((string)null); return; }
            if (obj is string) { w.Write((string)obj); return; }
            if (obj is bool) { w.Write((bool)obj); return; }
            if (obj is double) { w.Write((double)obj); return; }
            if (obj is float) { w.Write(double.Parse(((float)obj).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)); return; }
            if (obj is decimal) { w.Write((decimal)obj); return; }
            if (obj is ulong) { w.Write((ulong)obj); return; }
            if (obj is Enum || obj is IConvertible && obj.GetType().IsPrimitive) { w.Write(Convert.ToInt64(obj)); return; }
            if (obj is DateTime) { w.Write(((DateTime)obj).ToString(DateTimeFormatInfo.InvariantInfo)); return; }

            var dict = obj as IDictionary;
            if (dict != null)
            {
                w.WriteObjectStart();
                foreach (DictionaryEntry entry in dict) { w.WritePropertyName(entry.Key.ToString()); WriteValue(entry.Value, jsonWriter, hint); }
                w.WriteObjectEnd();
                return;
            }
            var list = obj as IEnumerable;
            if (list != null)
            {
                w.WriteArrayStart();
                foreach (var item in list) WriteValue(item, jsonWriter, hint);
                w.WriteArrayEnd();
                return;
            }

            // Any other object: its public fields and readable public properties.
            var type = obj.GetType();
            w.WriteObjectStart();
            if (hint) { w.WritePropertyName(HintTypeName); w.Write(type.AssemblyQualifiedName); }
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                w.WritePropertyName(field.Name);
                WriteValue(field.GetValue(obj), jsonWriter, hint);
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
                w.WritePropertyName(property.Name);
                WriteValue(property.GetValue(obj, null), jsonWriter, hint);
            }
            w.WriteObjectEnd();
        }
        #endregion

        #region Reading
        public static JsonData ToObject(string json)
        {
            return Read(new JsonReader(json));
        }

        public static T ToObject<T>(string json)
        {
            return ToObject<T>(new JsonReader(json));
        }

        public static T ToObject<T>(JsonReader reader)
        {
            return (T)Map(Read(reader), typeof(T), reader.TypeHinting);
        }

        static JsonData Read(JsonReader jsonReader)
        {
            var reader = jsonReader.reader;
            reader.Read();
            return ReadCurrent(reader);
        }

        static JsonData ReadCurrent(global::LitJson.JsonReader reader)
        {
            // A JSON null matches no case below and leaves this JsonData uninitialized (None). So
            // in this stub ToObject gives an empty JsonData for a null value, member or array
            // item, where LitJSON gives null.
            var data = new JsonData();
            switch (reader.Token)
            {
                case Token.ObjectStart:
                    data.SetJsonType(JsonType.Object);
                    while (reader.Read() && reader.Token == Token.PropertyName)
                    {
                        string name = (string)reader.Value;
                        reader.Read();
                        data[name] = ReadCurrent(reader);
                    }
                    break;
                case Token.ArrayStart:
                    data.SetJsonType(JsonType.Array);
                    while (reader.Read() && reader.Token != Token.ArrayEnd) data.Add(ReadCurrent(reader));
                    break;
                case Token.Int:
                case Token.Long:
                    data.SetNatural(Convert.ToInt64(reader.Value)); break;
                case Token.Double: data.SetReal((double)reader.Value); break;
                case Token.String: data.SetString((string)reader.Value); break;
                case Token.Boolean: data.SetBoolean((bool)reader.Value); break;
            }
            return data;
        }

        /// <summary>Turns a read JsonData into an instance of type; object and Hashtable targets get Hashtables and ArrayLists.</summary>
        static object Map(JsonData data, Type type, bool hint)
        {
            if (type == typeof(JsonData)) return data;
            type = Nullable.GetUnderlyingType(type) ?? type;
            switch (data.GetJsonType())
            {
                case JsonType.None:
                    return null;
                case JsonType.Object:
                    if (hint && data.Keys.Contains(HintTypeName))
                    {
                        var hinted = Type.GetType((string)data[HintTypeName]);
                        if (hinted != null && type.IsAssignableFrom(hinted)) type = hinted;
                    }
                    if (type == typeof(object) || type == typeof(IDictionary)) type = typeof(Hashtable);
                    var instance = Activator.CreateInstance(type, true);
                    var dict = instance as IDictionary;
                    var valueType = type.IsGenericType ? type.GetGenericArguments()[type.GetGenericArguments().Length - 1] : typeof(object);
                    foreach (var key in data.Keys)
                    {
                        if (dict != null) { dict[key] = Map(data[key], valueType, hint); continue; }
                        if (key == HintTypeName) continue;
                        var field = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
                        var property = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
                        if (field != null) field.SetValue(instance, Map(data[key], field.FieldType, hint));
                        else if (property != null && property.CanWrite) property.SetValue(instance, Map(data[key], property.PropertyType, hint), null);
                    }
                    return instance;
                case JsonType.Array:
                    var elementType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                    var items = new ArrayList();
                    for (int i = 0; i < data.Count; i++) items.Add(Map(data[i], elementType, hint));
                    if (type.IsArray) return items.ToArray(elementType);
                    if (type == typeof(object) || type == typeof(IList)) return items;
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items) list.Add(item);
                    return list;
                default:
                    var value = data.Value;
                    if (type == typeof(object))
                    {
                        // Whole numbers come back as int when they fit, as the LitJson package does.
                        if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
                        return value;
                    }
                    if (type.IsEnum) return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
