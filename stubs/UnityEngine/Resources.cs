// Stand-in for Unity's Resources (JSON assets under the output's Resources/ folder), JsonUtility and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Newtonsoft with Unity's field rules: serialized fields only (private [SerializeField] ones of base classes too), no properties.
    internal sealed class UnityFields : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type t) => Serial.Fields(t).Cast<MemberInfo>().ToList();
        protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
        {
            var p = base.CreateProperty(m, ms);
            p.Readable = p.Writable = true;
            var t = ((FieldInfo)m).FieldType;
            if (t == typeof(string) || t.IsArray || t.IsGenericType) p.ValueProvider = new EmptyForNull(p.ValueProvider, t);
            return p;
        }
        protected override JsonObjectContract CreateObjectContract(Type t)
        {
            var c = base.CreateObjectContract(t);
            if (typeof(Object).IsAssignableFrom(t)) c.DefaultCreator = () => Activator.CreateInstance(t, true);
            return c;
        }
    }

    // Unity writes a null string, array or list as empty.
    internal sealed class EmptyForNull : IValueProvider
    {
        readonly IValueProvider inner; readonly Type type;
        public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
        public object GetValue(object target) => inner.GetValue(target) ?? Serial.New(type);
        public void SetValue(object target, object value) => inner.SetValue(target, value);
    }

    // A field holding an asset holds its Resources path (read) ; JsonUtility writes such references as null.
    internal sealed class AssetRef : JsonConverter
    {
        public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
        {
            var tok = JToken.Load(r);
            if (tok.Type == JTokenType.String) return Resources.Ref((string)tok, t);
            if (tok is JObject o && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)) return Resources.FromJson(o, t, null);
            return null;
        }
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => w.WriteNull();
    }

    public static class Resources
    {
        internal static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(), ObjectCreationHandling = ObjectCreationHandling.Replace, Converters = { new AssetRef() },
        });
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static void Clear() => cache.Clear();
        static string Root => StandIn.ResourcesFolder;
        static string Norm(string p) => p.Replace('\\', '/').Trim('/');

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            if (!cache.TryGetValue(path, out var o))
            {
                var file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file)) return null;
                o = FromJson(JObject.Parse(File.ReadAllText(file)), systemTypeInstance, path);
            }
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, Norm(path));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.EnumerateFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.GetRelativePath(Root, f)[..^5], systemTypeInstance)).Where(o => o != null).ToArray();
        }

        // A referenced asset: the JSON one at that path, else (art: sprites, clips...) a blank placeholder named after it.
        internal static Object Ref(string path, Type t)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var o = Load(path, t);
            if (o != null || File.Exists(Path.Combine(Root, Norm(path) + ".json"))) return o;
            if (t.IsAbstract || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
            o = (Object)Activator.CreateInstance(t, true);
            o.name = Path.GetFileName(Norm(path));
            return cache[Norm(path)] = o;
        }

        // Reads one asset. Its class is the requested one, or the one named by a "class" key (a subclass, for LoadAll of a base type).
        internal static Object FromJson(JObject j, Type t, string path)
        {
            if (j["class"] is JValue cls) t = TypeNamed((string)cls, t) ?? t;
            // A GameObject, component or abstract type gives null here, unlike Unity's Resources,
            // which loads prefabs as GameObjects.
            if (t.IsAbstract || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = (string)(j["m_Name"] ?? j["name"]) ?? (path == null ? "" : Path.GetFileName(path));
            if (path != null) cache[path] = o;
            var names = Serial.Fields(t).Select(f => f.Name).ToList();
            foreach (var k in new[] { "class", "m_Name", "name" }) if (!names.Contains(k)) j.Remove(k);
            json.Populate(j.CreateReader(), o);
            if (o is ScriptableObject so) EngineCore.InitScriptable(so); else Serial.Defaults(o);
            return o;
        }
        static Type TypeNamed(string n, Type baseType)
        {
            if (!types.TryGetValue(n, out var t))
                types[n] = t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                    .FirstOrDefault(x => x.FullName == n || x.Name == n);
            return t != null && baseType.IsAssignableFrom(t) ? t : null;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var w = new StringWriter();
            Resources.json.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            if (obj is Object)
            {
                var j = new JObject();
                foreach (var f in Serial.Fields(obj.GetType())) j[f.Name] = f.GetValue(obj) is object v ? JToken.FromObject(v, Resources.json) : JValue.CreateNull();
                j.WriteTo(new JsonTextWriter(w) { Formatting = Resources.json.Formatting });
            }
            else Resources.json.Serialize(w, obj);
            return w.ToString();
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("JsonUtility.FromJson can't make a " + type.Name + "; use FromJsonOverwrite.");
            var o = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json)) Resources.json.Populate(new StringReader(json), objectToOverwrite);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    prefs = System.IO.File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(loadedFrom)) : new Dictionary<string, object>();
                }
                return prefs;
            }
        }
        internal static void Forget() { prefs = null; }
        static void Set(string key, object v) { Prefs[key] = v; Save(); }
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
        /// <summary>
        /// Every change through Set, DeleteKey or DeleteAll writes the whole file at once, whereas
        /// Unity keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Prefs, new JsonSerializerSettings { FloatFormatHandling = FloatFormatHandling.DefaultValue }));
    }
}
