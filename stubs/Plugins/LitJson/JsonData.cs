// Stand-in for the Unity fork of LitJSON's JsonData and IJsonWrapper (namespace SoltaVex.ThirdParty.LitJson):
// numbers are Natural (long) or Real (double), objects keep their keys in insertion order, and the
// Get*/Set* accessors are public. JSON text is written by the LitJson package's writer (see JsonMapper.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SoltaVex.ThirdParty.LitJson
{
    public interface IJsonWrapper : IList, IOrderedDictionary
    {
        bool IsArray { get; }
        bool IsBoolean { get; }
        bool IsNatural { get; }
        bool IsObject { get; }
        bool IsReal { get; }
        bool IsString { get; }
        bool GetBoolean();
        long GetNatural();
        double GetReal();
        string GetString();
        void SetBoolean(bool val);
        void SetNatural(long val);
        void SetReal(double val);
        void SetString(string val);
        JsonType GetJsonType();
        void SetJsonType(JsonType type);
        string ToJson();
        void ToJson(JsonWriter writer);
    }

    public class JsonData : IJsonWrapper, IEquatable<JsonData>
    {
        JsonType _type;
        bool _boolean;
        long _natural;
        double _real;
        string _string;
        List<JsonData> _array;
        Dictionary<string, JsonData> _object;
        List<string> _keys;

        public JsonData() { }
        public JsonData(bool boolean) { SetBoolean(boolean); }
        public JsonData(long number) { SetNatural(number); }
        public JsonData(double number) { SetReal(number); }
        public JsonData(string str) { SetString(str); }

        #region Type
        public bool IsArray { get { return _type == JsonType.Array; } }
        public bool IsBoolean { get { return _type == JsonType.Boolean; } }
        public bool IsNatural { get { return _type == JsonType.Natural; } }
        public bool IsObject { get { return _type == JsonType.Object; } }
        public bool IsReal { get { return _type == JsonType.Real; } }
        public bool IsString { get { return _type == JsonType.String; } }
        public JsonType GetJsonType() { return _type; }

        public void SetJsonType(JsonType type)
        {
            if (_type == type) return;
            _array = null; _object = null; _keys = null; _string = null;
            _type = type;
            if (type == JsonType.Array) _array = new List<JsonData>();
            if (type == JsonType.Object) { _object = new Dictionary<string, JsonData>(); _keys = new List<string>(); }
        }

        void Expect(JsonType type)
        {
            if (_type != type) throw new InvalidOperationException("Instance of JsonData is not a " + type + " (it is " + _type + ")");
        }

        List<JsonData> EnsureList()
        {
            if (_type == JsonType.None) SetJsonType(JsonType.Array);
            Expect(JsonType.Array);
            return _array;
        }

        Dictionary<string, JsonData> EnsureDictionary()
        {
            if (_type == JsonType.None) SetJsonType(JsonType.Object);
            Expect(JsonType.Object);
            return _object;
        }
        #endregion

        #region Values
        public bool GetBoolean() { Expect(JsonType.Boolean); return _boolean; }
        public long GetNatural() { Expect(JsonType.Natural); return _natural; }
        public double GetReal() { Expect(JsonType.Real); return _real; }
        public string GetString() { Expect(JsonType.String); return _string; }
        public void SetBoolean(bool val) { SetJsonType(JsonType.Boolean); _boolean = val; }
        public void SetNatural(long val) { SetJsonType(JsonType.Natural); _natural = val; }
        public void SetReal(double val) { SetJsonType(JsonType.Real); _real = val; }
        public void SetString(string val) { SetJsonType(JsonType.String); _string = val; }

        /// <summary>
        /// In this stub, a value of another type makes these casts throw InvalidOperationException
        /// from Expect, where LitJSON's explicit operators throw InvalidCastException.
        /// </summary>
        public static explicit operator bool(JsonData data) { return data.GetBoolean(); }
        public static explicit operator long(JsonData data) { return data.GetNatural(); }
        public static explicit operator double(JsonData data) { return data.GetReal(); }
        public static explicit operator string(JsonData data) { return data.GetString(); }

        /// <summary>The plain .NET value: bool, long, double, string or null (objects and arrays give themselves).</summary>
        internal object Value
        {
            get
            {
                switch (_type)
                {
                    case JsonType.Boolean: return _boolean;
                    case JsonType.Natural: return _natural;
                    case JsonType.Real: return _real;
                    case JsonType.String: return _string;
                    case JsonType.None: return null;
                    default: return this;
                }
            }
        }
        #endregion

        #region Object and array
        public int Count
        {
            // On an uninitialized or scalar value this stub gives 0, where LitJSON's Count throws
            // InvalidOperationException.
            get { return _type == JsonType.Array ? _array.Count : _type == JsonType.Object ? _keys.Count : 0; }
        }

        public ICollection<string> Keys
        {
            get { EnsureDictionary(); return _keys; }
        }

        public JsonData this[string propName]
        {
            get { return EnsureDictionary()[propName]; }
            set
            {
                var dict = EnsureDictionary();
                if (!dict.ContainsKey(propName)) _keys.Add(propName);
                dict[propName] = value;
            }
        }

        public JsonData this[int index]
        {
            get { return _type == JsonType.Object ? _object[_keys[index]] : EnsureList()[index]; }
            set { if (_type == JsonType.Object) _object[_keys[index]] = value; else EnsureList()[index] = value; }
        }

        public int Add(object value)
        {
            var list = EnsureList();
            list.Add(ToJsonData(value));
            return list.Count - 1;
        }

        public void Clear()
        {
            if (IsObject) { _object.Clear(); _keys.Clear(); }
            else if (IsArray) _array.Clear();
        }

        public bool Remove(string key)
        {
            _keys.Remove(key);
            return EnsureDictionary().Remove(key);
        }

        static JsonData ToJsonData(object value)
        {
            if (value == null) return null;
            var data = value as JsonData;
            if (data != null) return data;
            if (value is bool) return new JsonData((bool)value);
            if (value is double || value is float || value is decimal) return new JsonData(Convert.ToDouble(value));
            if (value is string) return new JsonData((string)value);
            if (value is IConvertible) return new JsonData(Convert.ToInt64(value));
            throw new ArgumentException("Unable to wrap the given object with JsonData");
        }
        #endregion

        #region Text
        public string ToJson()
        {
            var writer = new JsonWriter();
            ToJson(writer);
            return writer.ToString();
        }

        public void ToJson(JsonWriter writer)
        {
            JsonMapper.WriteValue(this, writer, false);
        }

        public override string ToString()
        {
            switch (_type)
            {
                case JsonType.Array: return "JsonData array";
                case JsonType.Object: return "JsonData object";
                case JsonType.None: return "Uninitialized JsonData";
                case JsonType.String: return _string;
                case JsonType.Boolean: return _boolean.ToString();
                case JsonType.Natural: return _natural.ToString();
                default: return _real.ToString();
            }
        }

        public bool Equals(JsonData x)
        {
            if (x == null || x._type != _type) return false;
            return _type == JsonType.Object || _type == JsonType.Array ? ReferenceEquals(this, x) : Equals(Value, x.Value);
        }
        #endregion

        #region IList and IOrderedDictionary
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (IsObject) return ((IDictionary)this).GetEnumerator();
            return EnsureList().GetEnumerator();
        }

        IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IOrderedDictionary)this).GetEnumerator(); }

        IDictionaryEnumerator IOrderedDictionary.GetEnumerator()
        {
            var ordered = new OrderedDictionary();
            foreach (var key in Keys) ordered.Add(key, _object[key]);
            return ordered.GetEnumerator();
        }

        object IList.this[int index] { get { return this[index]; } set { this[index] = ToJsonData(value); } }
        object IOrderedDictionary.this[int index] { get { return this[index]; } set { this[index] = ToJsonData(value); } }
        object IDictionary.this[object key] { get { return this[(string)key]; } set { this[(string)key] = ToJsonData(value); } }
        ICollection IDictionary.Keys { get { EnsureDictionary(); return _keys.ToArray(); } }
        ICollection IDictionary.Values
        {
            get
            {
                EnsureDictionary();
                return _keys.ConvertAll(k => _object[k]);
            }
        }
        bool IDictionary.Contains(object key) { return EnsureDictionary().ContainsKey((string)key); }
        void IDictionary.Add(object key, object value) { this[(string)key] = ToJsonData(value); }
        void IDictionary.Remove(object key) { Remove((string)key); }
        bool IDictionary.IsFixedSize { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }
        void IOrderedDictionary.Insert(int index, object key, object value) { EnsureDictionary()[(string)key] = ToJsonData(value); _keys.Insert(index, (string)key); }
        void IOrderedDictionary.RemoveAt(int index) { Remove(_keys[index]); }
        int IList.Add(object value) { return Add(value); }
        bool IList.Contains(object value) { return EnsureList().Contains(ToJsonData(value)); }
        int IList.IndexOf(object value) { return EnsureList().IndexOf(ToJsonData(value)); }
        void IList.Insert(int index, object value) { EnsureList().Insert(index, ToJsonData(value)); }
        void IList.Remove(object value) { EnsureList().Remove(ToJsonData(value)); }
        void IList.RemoveAt(int index) { EnsureList().RemoveAt(index); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        void ICollection.CopyTo(Array array, int index)
        {
            if (IsObject) foreach (var key in _keys) array.SetValue(new DictionaryEntry(key, _object[key]), index++);
            else ((ICollection)EnsureList()).CopyTo(array, index);
        }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        #endregion
    }
}
