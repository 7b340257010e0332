// Stand-in for Unity's Resources and JsonUtility: an asset at Resources path P is the JSON file P.json under
// Engine.resourcesPath, read into a new instance of the type it names ("$type") or the type asked for; its public and
// [SerializeField] fields by name; a field holding a UnityEngine.Object is written as that asset's Resources path (or
// inline as an object). A prefab is the JSON of its first component ("$type"), with its other components in a
// "$components" array; a component written inline in a prefab's field sits on a child object named after the
// field, and the components of a "$children" array on child objects (made before the fields are read); a field
// written "/a/b" holds the object at that path inside the prefab (set once the whole prefab is read, so it may name
// an object made later). A path with no file gives a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityStandIn;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// A path with no file gives a new blank placeholder of the asked type here, unlike Unity,
        /// which returns null. Only Object or an abstract type gives null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) { return Assets.Load(path, systemTypeInstance); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs synchronously, so the request is already complete with its asset set
            // when it is returned. In Unity the asset is only available once the request is done.
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static T[] LoadAll<T>(string path) where T : Object { return Assets.LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return Assets.LoadAll(path, typeof(Object)).ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance) { return Assets.LoadAll(path, systemTypeInstance).ToArray(); }
        /// <summary>
        /// This only drops the path's cache entry, so a later Load reads the file again. It accepts
        /// a GameObject or component, which Unity rejects here.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { Assets.Unload(assetToUnload); }
        /// <summary>
        /// Nothing is unloaded here; the returned operation is already complete, unlike Unity,
        /// which frees unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // A UnityEngine.Object field is written as its Resources path here, or as null if it
            // was not loaded from one, where Unity writes its instance ID.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Assets.Settings);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var o = Cloner.New(type);
            JsonConvert.PopulateObject(json, o, Assets.Settings);
            if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Assets.Settings);
            if (objectToOverwrite is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    static class Assets
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<Object, string> s_paths = new Dictionary<Object, string>();
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectReferenceConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        internal static void Clear() { s_cache.Clear(); s_paths.Clear(); }
        internal static string PathOf(Object o) { return o != null && s_paths.TryGetValue(o, out var p) ? p : null; }

        static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }

        internal static Object Load(string path, Type type)
        {
            path = Normalize(path);
            if (!s_cache.TryGetValue(path, out var asset) || asset == null)
            {
                asset = Read(path, type);
                if (asset == null) return null;
                s_cache[path] = asset;
                s_paths[asset] = path;
            }
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        internal static IEnumerable<Object> LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Engine.resourcesPath, Normalize(path));
            if (!Directory.Exists(dir)) return Enumerable.Empty<Object>();
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.ChangeExtension(f.Substring(Engine.resourcesPath.Length + 1), null))
                .Distinct().Select(p => Load(p, type)).Where(o => o != null);
        }

        internal static void Unload(Object asset)
        {
            var path = PathOf(asset);
            if (path != null) { s_cache.Remove(path); s_paths.Remove(asset); }
        }

        static Object Read(string path, Type type)
        {
            var file = Path.Combine(Engine.resourcesPath, path);
            if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (var ext in new[] { ".txt", ".csv", ".bytes" })
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllText(file + ext)) { name = Path.GetFileName(path) };
                if (typeof(TextAsset).IsAssignableFrom(type) && File.Exists(file + ".json"))
                    return new TextAsset(File.ReadAllText(file + ".json")) { name = Path.GetFileName(path) };
            }
            if (File.Exists(file + ".json"))
            {
                var json = JObject.Parse(File.ReadAllText(file + ".json"));
                var named = (string)json["$type"];
                var t = named != null ? Engine.FindType(named) : type;
                if (t == null) { Debug.LogError("Resources: unknown type " + named + " in " + path); return null; }
                return FromJson(json, t, Path.GetFileName(path), path);
            }
            return Placeholder(type, Path.GetFileName(path));
        }

        /// <summary>A new asset of type t from a JSON object: a ScriptableObject or other asset, or a prefab holding component t.</summary>
        internal static Object FromJson(JObject json, Type t, string name, string path)
        {
            json.Remove("$type");
            Object asset;
            object target;
            if (typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(name, true);
                if (path != null) { s_cache[path] = go; s_paths[go] = path; }
                target = go.GetComponent(t) ?? Engine.CreateComponentRaw(go, t);
                asset = go;
            }
            else if (t == typeof(GameObject)) return new GameObject(name, true) { m_isPlaceholder = true };
            else
            {
                asset = Engine.CreateAsset(t);
                asset.name = name;
                if (path != null) { s_cache[path] = asset; s_paths[asset] = path; }
                target = asset;
            }
            var others = json["$components"] as JArray;
            json.Remove("$components");
            var outer = s_fixups;
            if (asset is GameObject) s_fixups = new List<Action>();
            try
            {
                Populate(json, target);
                if (others != null)
                    foreach (JObject more in others)
                    {
                        var ct = Engine.FindType((string)more["$type"]);
                        more.Remove("$type");
                        Populate(more, ((GameObject)asset).GetComponent(ct) ?? Engine.CreateComponentRaw((GameObject)asset, ct));
                    }
                if (asset is GameObject) foreach (var fix in s_fixups) fix();
            }
            finally { s_fixups = outer; }
            if (asset is ScriptableObject so) Engine.AwakeAsset(so);
            return asset;
        }

        [ThreadStatic] static GameObject s_owner;
        // The object being populated and its JSON's path (a reader's paths start with it); the "/path" references
        // of the prefab being read that name an object not made yet, set at the end of its FromJson.
        [ThreadStatic] static object s_target;
        [ThreadStatic] static string s_targetPath;
        [ThreadStatic] static List<Action> s_fixups;

        static void Populate(JObject json, object target)
        {
            var owner = s_owner;
            var outerTarget = s_target;
            var outerPath = s_targetPath;
            var children = json["$children"] as JArray;
            json.Remove("$children");
            if (target is Component comp)
            {
                s_owner = comp.gameObject;
                if (children != null)
                    foreach (JObject more in children)
                    {
                        var ct = Engine.FindType((string)more["$type"]);
                        more.Remove("$type");
                        var child = new GameObject((string)more["name"] ?? ct.Name, comp.gameObject.m_isAsset);
                        child.transform.SetParent(comp.transform, false);
                        Populate(more, child.GetComponent(ct) ?? Engine.CreateComponentRaw(child, ct));
                    }
            }
            s_target = target;
            s_targetPath = json.Path;
            try { using (var reader = json.CreateReader()) JsonSerializer.Create(Settings).Populate(reader, target); }
            finally { s_owner = owner; s_target = outerTarget; s_targetPath = outerPath; }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            if (target is Component c) Placeholders.Fill(c);
        }

        static Object Placeholder(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, true) { m_isPlaceholder = true };
                return go;
            }
            if (type.IsAbstract || type == typeof(Object)) return null;
            var asset = Engine.CreateAsset(type);
            asset.name = name;
            if (asset is ScriptableObject so) Engine.AwakeAsset(so);
            return asset;
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            // Unity serializes a class of its own by its fields even when it is a collection (e.g. a
            // SerializableDictionary subclass, by its keys and values lists), and so are Unity objects (Transform).
            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType) || !objectType.IsArray && !objectType.IsGenericType && !objectType.IsPrimitive && objectType != typeof(string)
                    && typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType)
                    && objectType.Namespace?.StartsWith("System") != true)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Serialized.Fields(objectType).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                }
                if (!objectType.IsValueType && !objectType.IsAbstract) c.DefaultCreator = () => Cloner.New(objectType);
                return c;
            }
        }

        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var at = reader.Path;
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                var text = token.Type == JTokenType.String ? (string)token : null;
                if (text != null && text.StartsWith("/") && s_owner != null)
                {
                    // "/a/b": the object at that path inside the prefab being read.
                    var found = Find(s_owner, text, objectType);
                    if (found == null && s_fixups != null)
                    {
                        // Not made yet: set once the whole prefab is read.
                        var owner = s_owner;
                        var target = s_target;
                        var field = at.Substring(Math.Min(at.Length, s_targetPath.Length)).TrimStart('.');
                        s_fixups.Add(() => Assign(target, field, Find(owner, text, objectType)));
                    }
                    return found;
                }
                if (text != null) return Load(text, objectType);
                if (token is JObject obj)
                {
                    var named = (string)obj["$type"];
                    var t = named != null ? Engine.FindType(named) : objectType;
                    if (s_owner != null && t != null && typeof(Component).IsAssignableFrom(t))
                    {
                        // A component written inline in a prefab's component sits on a child object named after the field.
                        obj.Remove("$type");
                        var child = new GameObject(reader.Path.Split('.').Last(), s_owner.m_isAsset);
                        child.transform.SetParent(s_owner.transform, false);
                        var c = child.GetComponent(t) ?? Engine.CreateComponentRaw(child, t);
                        Populate(obj, c);
                        return c;
                    }
                    return t == null ? null : FromJson(obj, t, (string)obj["name"] ?? t.Name, null);
                }
                return null;
            }
            static object Find(GameObject owner, string path, Type type)
            {
                var found = owner.transform.root.Find(path.Substring(1));
                if (found == null) return null;
                return type == typeof(GameObject) ? (object)found.gameObject : found.GetComponent(type);
            }

            /// <summary>Sets the value at a reader's field path ("a.b[2]") inside target.</summary>
            static void Assign(object target, string path, object value)
            {
                var parts = Regex.Matches(path, @"[^.\[\]]+|\[\d+\]").Cast<Match>().Select(m => m.Value).ToList();
                for (int i = 0; i < parts.Count; i++)
                {
                    var last = i == parts.Count - 1;
                    if (parts[i][0] == '[')
                    {
                        var list = (System.Collections.IList)target;
                        var k = int.Parse(parts[i].Trim('[', ']'));
                        if (last) list[k] = value; else target = list[k];
                    }
                    else
                    {
                        var f = Serialized.Fields(target.GetType()).First(x => x.Name == parts[i]);
                        if (last) f.SetValue(target, value); else target = f.GetValue(target);
                    }
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var path = PathOf((Object)value);
                if (path == null) writer.WriteNull(); else writer.WriteValue(path);
            }
        }
    }
}
