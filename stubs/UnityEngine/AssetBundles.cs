// Stand-in for Unity 5.6's asset bundles: AssetBundle, AssetBundleCreateRequest, AssetBundleRequest,
// AssetBundleManifest, Caching and Hash128. Real bundles can't be built here, so the stand-in's bundle is a UTF-8 JSON
// document (a file, a download or bytes in memory):
//   { "name": "cards",                                     (optional)
//     "assets": { "assets/bundles/cards/card list.json": { "$type": "CardListData", ...fields as in src/Resources },
//                 "assets/abtests/store.json.delta": "plain text, loaded as a TextAsset",
//                 "AssetBundleManifest": { "$type": "AssetBundleManifest",
//                                          "bundles": [ { "name": "cards", "hash": "<32 hex digits>" } ] } } }
// Each asset is read by the same JSON reader as Resources.Load; an asset is found by its path or its file name (with or
// without extension), ignoring case. GetAllAssetNames gives the paths in lower case, as Unity does. The cache of
// WWW.LoadFromCacheOrDownload is a folder under Application.temporaryCachePath, keyed by URL and hash.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Turns a JSON bundle into a table of asset tokens keyed by path, builds an asset when it is
    /// first loaded (or again once destroyed) and keeps it per key, so later loads return the same
    /// object until Unload; the request types only carry results made synchronously. The manifest
    /// reads each bundle's hash from hex text, and Caching names a cache file by the MD5 of the URL
    /// plus the hash.
    /// </summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get { return allAssets.FirstOrDefault(); } }
        public Object[] allAssets { get; internal set; } = new Object[0];
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, JToken> m_assets = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle() { }

        /// <summary>A bundle read from the stand-in's JSON bundle format; null (with an error logged) when the data isn't one.</summary>
        internal static AssetBundle Read(byte[] data, string source)
        {
            try
            {
                var json = JObject.Parse(Network.Decode(data));
                if (!(json["assets"] is JObject assets)) throw new FormatException("no \"assets\" object");
                var b = new AssetBundle { name = (string)json["name"] ?? "" };
                foreach (var p in assets.Properties()) b.m_assets[p.Name] = p.Value;
                return b;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is FormatException || e is InvalidCastException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + source + "': " + e.Message);
                return null;
            }
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : Read(binary, "memory"); }
        public static AssetBundle LoadFromFile(string path)
        {
            if (File.Exists(path)) return Read(File.ReadAllBytes(path), path);
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Created(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Created(LoadFromFile(path)); }
        /// <summary>
        /// Unlike Unity, where a create request finishes over later frames, the request is already
        /// complete when returned, carrying a bundle or null.
        /// </summary>
        static AssetBundleCreateRequest Created(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { assetBundle = b };
            r.Complete();
            return r;
        }

        string Key(string name)
        {
            if (m_destroyed || string.IsNullOrEmpty(name)) return null;
            if (m_assets.ContainsKey(name)) return m_assets.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            return m_assets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase))
                ?? m_assets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
        }

        Object Load(string key, Type type)
        {
            if (!m_loaded.TryGetValue(key, out var asset) || asset == null)
            {
                var token = m_assets[key];
                string assetName = Path.GetFileNameWithoutExtension(key);
                if (token.Type == JTokenType.String) asset = new TextAsset((string)token) { name = assetName };
                else if (token is JObject obj)
                {
                    var named = (string)obj["$type"];
                    var t = named != null ? Engine.FindType(named) : type;
                    if (t == null || t.IsAbstract || t == typeof(Object)) { Debug.LogError("AssetBundle " + name + ": no type for asset " + key); return null; }
                    asset = Assets.FromJson((JObject)obj.DeepClone(), t, assetName, null);
                }
                if (asset == null) return null;
                m_loaded[key] = asset;
            }
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public bool Contains(string name) { return Key(name) != null; }
        public string[] GetAllAssetNames() { return m_destroyed ? new string[0] : m_assets.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (type == null) throw new NullReferenceException("The input type cannot be null.");
            var key = Key(name);
            return key == null ? null : Load(key, type);
        }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return Request(LoadAsset(name, type)); }
        /// <summary>
        /// Unity's version also returns the asset's sub-assets; this stub gives at most the main
        /// asset.
        /// </summary>
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            var a = LoadAsset<T>(name);
            return a == null ? new T[0] : new[] { a };
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public Object[] LoadAllAssets(Type type)
        {
            return m_destroyed ? new Object[0] : m_assets.Keys.ToArray().Select(k => Load(k, type)).Where(o => o != null).ToArray();
        }
        public AssetBundleRequest LoadAllAssetsAsync() { return Request(LoadAllAssets()); }

        static AssetBundleRequest Request(params Object[] assets)
        {
            var r = new AssetBundleRequest { allAssets = assets.Where(a => a != null).ToArray() };
            r.Complete();
            return r;
        }

        /// <summary>Frees the bundle; with true, also destroys the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in m_loaded.Values) if (o != null) DestroyImmediate(o);
            m_loaded.Clear();
            m_destroyed = true;
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        [Serializable]
        sealed class Entry { public string name; public string hash; }

        [SerializeField] Entry[] bundles = new Entry[0];

        AssetBundleManifest() { }

        public string[] GetAllAssetBundles() { return bundles.Select(b => b.name).ToArray(); }
        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            var e = bundles.FirstOrDefault(b => b.name == assetBundleName);
            return e == null ? new Hash128() : Hash128.Parse(e.hash);
        }
    }

    public struct Hash128
    {
        readonly uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3; }

        public override string ToString() { return string.Format("{0:x8}{1:x8}{2:x8}{3:x8}", m_u32_0, m_u32_1, m_u32_2, m_u32_3); }

        public static Hash128 Parse(string hashString)
        {
            var s = (hashString ?? "").PadRight(32, '0');
            Func<int, uint> part = i => { uint.TryParse(s.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out var v); return v; };
            return new Hash128(part(0), part(1), part(2), part(3));
        }

        public override bool Equals(object obj) { return obj is Hash128 h && this == h; }
        public override int GetHashCode() { return (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.m_u32_0 == b.m_u32_0 && a.m_u32_1 == b.m_u32_1 && a.m_u32_2 == b.m_u32_2 && a.m_u32_3 == b.m_u32_3; }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
    }

    public static class Caching
    {
        /// <summary>True when WWW.LoadFromCacheOrDownload has already stored this url at this hash.</summary>
        public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(FileFor(url, hash)); }

        internal static string FileFor(string url, Hash128 hash)
        {
            string key;
            using (var md5 = MD5.Create()) key = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(url)).Select(b => b.ToString("x2")));
            return Path.Combine(Path.Combine(Application.temporaryCachePath, "UnityCache"), Path.Combine(key, hash.ToString()));
        }
    }
}
