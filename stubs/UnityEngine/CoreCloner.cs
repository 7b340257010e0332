// Stand-in internals: Instantiate's copy of serialized fields (references inside the copied hierarchy point at the
// copies), and the blank placeholders a scene or prefab would otherwise have supplied (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine;

namespace UnityStandIn
{
    static class Serialized
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(UnityEngine.Object); t = t.BaseType)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!fi.IsInitOnly && !fi.IsNotSerialized && !fi.IsDefined(typeof(CompilerGeneratedAttribute), false)
                            && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) && IsSerializableType(fi.FieldType))
                            list.Add(fi);
                return s_fields[type] = list.ToArray();
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            // Nested containers pass here: an array or List whose elements are arrays or Lists
            // counts as serializable in this stub, unlike Unity, which does not serialize nested
            // arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            return t.IsSerializable || t.Namespace == "UnityEngine";
        }
    }

    static class Cloner
    {
        internal static UnityEngine.Object Instantiate(UnityEngine.Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = Engine.CreateAsset(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Engine.AwakeAsset(so);
                return copy;
            }
            var map = new Dictionary<object, object>(new RefComparer());
            var root = CloneTree(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, 0);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            Engine.SetAsset(root, parent != null && parent.gameObject.m_isAsset);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent != null && worldStays)
            {
                t.position = srcGo.transform.position;
                t.rotation = srcGo.transform.rotation;
            }
            Engine.RefreshActivation(root);
            return (UnityEngine.Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { layer = src.layer, tag = src.tag };
            go.m_activeSelf = src.m_activeSelf;
            go.m_isPlaceholder = src.m_isPlaceholder;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform sr && go.transform is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta;
            }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = Engine.CreateComponentRaw(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                map[c] = copy;
            }
            foreach (var child in src.transform.m_children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_parent = go.transform;
                go.transform.m_children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Serialized.Fields(src.GetType()))
                if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
            if (src is ICloneState cs) cs.CopyStateTo(dst);
        }

        static bool TryCopy(object v, Type type, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return true;
            if (v is UnityEngine.Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (depth > 7) return false;
            if (v is Array arr)
            {
                var et = type.IsArray ? type.GetElementType() : v.GetType().GetElementType();
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), et, map, depth + 1, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            var vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)v) list.Add(TryCopy(item, et, map, depth + 1, out var e) ? e : null);
                result = list;
                return true;
            }
            // A struct is kept as one boxed value, so arrays, lists and hierarchy object
            // references inside it are neither copied nor remapped to the copies in this stub,
            // unlike Unity's Instantiate, which serializes struct fields like any others.
            if (vt.IsValueType) return true;
            if (!Serialized.IsSerializableType(vt)) return false;
            // The copy is built from the value's runtime type, so a subclass instance held in a
            // base-typed field keeps its subclass and extra fields in this stub, unlike Unity's
            // serialization without SerializeReference, which rebuilds it as the declared field
            // type.
            var inst = New(vt);
            CopyFields(v, inst, map, depth + 1);
            result = inst;
            return true;
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
        }

        sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }
    }

    /// <summary>Lets a stand-in component carry its non-field state (a widget's value) into an Instantiate copy.</summary>
    interface ICloneState { void CopyStateTo(object copy); }

    static class Placeholders
    {
        [ThreadStatic] static List<Type> s_chain;

        /// <summary>Gives each empty serialized object field of a new component the blank object a scene would have held.</summary>
        internal static void Fill(Component c)
        {
            var type = c.GetType();
            if (type.Assembly == typeof(Placeholders).Assembly) return;
            var chain = s_chain ?? (s_chain = new List<Type>());
            if (chain.Contains(type)) return;
            chain.Add(type);
            try
            {
                foreach (var f in Serialized.Fields(type))
                    if (f.GetValue(c) == null && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(c, Make(f.FieldType, f.Name, c.gameObject, chain));
                Normalize(c, 0);
            }
            finally { chain.Remove(type); }
        }

        /// <summary>As Unity's deserialization leaves them: no serialized string, array, list or plain serializable
        /// object is null (the ones inside such objects included).</summary>
        internal static void Normalize(object target, int depth)
        {
            if (depth > 7 || target.GetType().Assembly == typeof(Placeholders).Assembly) return;
            foreach (var f in Serialized.Fields(target.GetType()))
            {
                var ft = f.FieldType;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(ft)) f.SetValue(target, v = Cloner.New(ft));
                }
                if (v != null && !(v is UnityEngine.Object) && ft.IsClass && ft != typeof(string) && !ft.IsArray && !ft.IsGenericType) Normalize(v, depth + 1);
                else if (v is System.Collections.IEnumerable items && !(v is string))
                    foreach (var item in items)
                        if (item != null && !(item is UnityEngine.Object) && item.GetType().IsClass && !(item is string)) Normalize(item, depth + 1);
            }
        }

        static UnityEngine.Object Make(Type ft, string name, GameObject owner, List<Type> chain)
        {
            if (ft.IsAbstract || ft == typeof(UnityEngine.Object) || ft == typeof(Component) || chain.Contains(ft)
                || typeof(ScriptableObject).IsAssignableFrom(ft)) return null;
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                var child = new GameObject(name, owner.m_isAsset) { m_isPlaceholder = true };
                child.transform.m_parent = owner.transform;
                owner.transform.m_children.Add(child.transform);
                if (ft == typeof(GameObject)) return child;
                return child.AddComponent(ft);
            }
            var asset = Engine.CreateAsset(ft);
            asset.name = name;
            if (asset is ScriptableObject so) Engine.AwakeAsset(so);
            return asset;
        }
    }
}
