// Stand-in for Unity's serializer rules: which fields are serialized, the defaults it leaves, and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serial
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields, Unity's rules: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type;
        // private ones of base classes included. Stand-in types also serialize their auto-property backing fields.
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly && ((int)f.Attributes & 0x80) == 0 /* not [NonSerialized] */ && CanSerialize(f.FieldType) && list.All(x => x.Name != f.Name)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == stubs && f.Name.EndsWith(">k__BackingField")))
                        list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool Marked(Type t) => ((int)t.Attributes & 0x2000) != 0; // [Serializable]
        static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        internal static bool IsClass(Type t) => t.IsClass && !t.IsAbstract && Marked(t)
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && !(t.Namespace ?? "").StartsWith("System");
        static bool IsStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && (t.Assembly == stubs || Marked(t))
            && !(t.Namespace ?? "").StartsWith("System");
        static Type Element(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : typeof(Array)) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool CanSerializeOne(Type t) => Plain(t) || typeof(Object).IsAssignableFrom(t) || IsClass(t) || IsStruct(t);
        internal static bool CanSerialize(Type t)
        {
            var e = Element(t);
            return e != null ? CanSerializeOne(e) && (!e.IsArray && Element(e) == null) : CanSerializeOne(t);
        }

        internal static object New(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Element(t) != null || IsClass(t))
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            return null;
        }

        // Gives null serialized strings, arrays, lists and [Serializable] class fields an empty value, recursively, as Unity leaves them.
        internal static void Defaults(object o, int depth = 0)
        {
            if (o == null || depth > 10) return;
            foreach (var f in Fields(o.GetType()))
            {
                var ft = f.FieldType; var v = f.GetValue(o);
                if (v == null) { v = New(ft); if (v == null) continue; f.SetValue(o, v); }
                if (IsClass(ft)) Defaults(v, depth + 1);
                else if (IsStruct(ft) && ft.Assembly != stubs) { Defaults(v, depth + 1); f.SetValue(o, v); }
                else if (v is IList l && Element(ft) is Type et && IsClass(et))
                    for (int i = 0; i < l.Count; i++)
                    {
                        if (l[i] == null) l[i] = New(et);
                        Defaults(l[i], depth + 1);
                    }
            }
        }

        // Copies serialized fields from src to dst: values by value, collections and [Serializable] classes deeply,
        // references to Objects in map replaced by their copies.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // Past ten levels this copy gives null and logs nothing. Unity's serializer warns when
            // it passes its depth limit of ten.
            if (v == null || depth > 10) return null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            if (Plain(t)) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList l && Element(t) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in l) nl.Add(Copy(x, map, depth + 1));
                return nl;
            }
            if (IsClass(t) || IsStruct(t) && t.Assembly != stubs)
            {
                var n = t.IsValueType ? Activator.CreateInstance(t) : New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }

    internal static class Clone
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (!Object.Alive(original)) throw new ArgumentException("Instantiate: the original is null or destroyed.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
                var map = new Dictionary<Object, Object>();
                var pairs = new List<(Component, Component)>();
                var g = Tree(srcGo, map, pairs);
                foreach (var (a, b) in pairs) { Serial.CopyFields(a, b, map); Serial.Defaults(b); }
                g.name = srcGo.name + "(Clone)";
                var t = g.transform;
                t.Attach(parent);
                if (pose.HasValue) { t.position = pose.Value.pos; t.rotation = pose.Value.rot; }
                else if (parent == null || worldStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                g.sceneData = parent == null ? SceneRegistry.active : null;
                foreach (var x in g.Down(true).ToList()) EngineCore.Register(x);
                EngineCore.Sync(g);
                return map[original];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            Serial.CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) EngineCore.InitScriptable(so);
            return copy;
        }

        static GameObject Tree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, src.transform is RectTransform) { layer = src.layer, tag = src.tag };
            g._active = src._active;
            map[src] = g; map[src.transform] = g.transform;
            g.transform.CopyPose(src.transform);
            foreach (var c in src.comps.Skip(1))
            {
                if (c.destroyed) continue;
                var k = EngineCore.Create(c.GetType(), g);
                if (c is Behaviour b) ((Behaviour)k)._enabled = b._enabled;
                g.comps.Add(k);
                map[c] = k; pairs.Add((c, k));
            }
            foreach (var ch in src.transform.children)
                if (!ch.destroyed) Tree(ch.gameObject, map, pairs).transform.Attach(g.transform);
            return g;
        }
    }
}
