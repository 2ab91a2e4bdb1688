// Plain stand-in for Unity's serialization: Instantiate's deep copy, Resources.Load from the JSON prefab
// files beside the game assembly (blank placeholders for missing art), JsonUtility and PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The fields Unity serializes: public or [SerializeField], not [NonSerialized], of a serializable type;
        /// a plain class's base class gives its fields only when it is [Serializable] too.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && (t == type || t.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && IsSerializable(f.FieldType))
                        yield return f;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && !t.IsGenericType) || (t.IsClass && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t));
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            // Only a GameObject or a Component can be copied here: for any other Object, source is
            // null and the copy fails, whereas Unity's Instantiate also clones assets such as a
            // ScriptableObject.
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyObject(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                foreach (var f in SerializedFields(pair.Key.GetType()))
                    f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map, 0));
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) Engine.AwakeHierarchy(copy);
            return (T)map[original];
        }

        static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            foreach (var c in source.components)
            {
                Component cc;
                if (c is Transform)
                {
                    if (c is RectTransform) ReplaceTransform(copy, new RectTransform());
                    cc = copy.transform;
                }
                else
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.gameObject = copy;
                    copy.components.Add(cc);
                }
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                CopyObject(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal static void ReplaceTransform(GameObject go, Transform t)
        {
            var old = go.transform;
            t.gameObject = go;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            foreach (var child in old.children.ToList()) { child._parent = t; t.children.Add(child); }
            t._parent = old._parent;
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = t;
            go.components[0] = t;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 10) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsClass && type != typeof(string))
            {
                var copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) { return Load<Object>(path); }

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out var found)) return (T)found;
            var file = PrefabFile(path);
            // When no prefab file matches, this stub gives a blank GameObject, or a new unattached
            // instance of T, and caches it under the path, whereas Unity's Resources.Load returns
            // null for a path it cannot find; asking for a Component type also yields such a blank
            // instance even when the file exists, since only Object and GameObject read the
            // prefab.
            Object asset;
            if (file != null && typeof(T).IsAssignableFrom(typeof(GameObject))) asset = PrefabLoader.Load(JObject.Parse(File.ReadAllText(file)));
            else if (typeof(T) == typeof(Object) || typeof(T) == typeof(GameObject)) asset = new GameObject(path, true);
            else asset = (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = file != null ? asset.name : path;
            loaded[(path, typeof(T))] = asset;
            return (T)asset;
        }

        static string PrefabFile(string path)
        {
            var dirs = new[] { AppContext.BaseDirectory }.Concat(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.Location != "").Select(a => Path.GetDirectoryName(a.Location)));
            return dirs.Select(d => Path.Combine(d, "Resources", path + ".json")).FirstOrDefault(File.Exists);
        }
    }

    /// <summary>Reads a prefab file: see DESIGN.md, point 13.</summary>
    internal static class PrefabLoader
    {
        internal static GameObject Load(JObject json)
        {
            var members = new List<(Component, JObject)>();
            var root = Build(json, null, members);
            foreach (var (component, entry) in members)
                foreach (var prop in entry.Properties().Where(p => p.Name != "type"))
                    Set(component, prop.Name, prop.Value, root);
            return root;
        }

        static GameObject Build(JObject json, Transform parent, List<(Component, JObject)> members)
        {
            var go = new GameObject((string)json["name"] ?? "", true);
            go.tag = (string)json["tag"] ?? "Untagged";
            if (json["layer"] != null) go.layer = LayerMask.NameToLayer((string)json["layer"]);
            if (json["active"] != null && !(bool)json["active"]) go.SetActive(false);
            foreach (JObject entry in json["components"] ?? new JArray())
            {
                var type = FindType((string)entry["type"]);
                members.Add((go.AddComponent(type), entry));
            }
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector(json["position"], Vector3.zero);
            go.transform.localRotation = Quaternion.Euler(Vector(json["rotation"], Vector3.zero));
            go.transform.localScale = Vector(json["scale"], Vector3.one);
            foreach (JObject child in json["children"] ?? new JArray()) Build(child, go.transform, members);
            return go;
        }

        static Vector3 Vector(JToken token, Vector3 fallback)
        {
            return token == null ? fallback : new Vector3((float)token[0], (float)token[1], (float)token[2]);
        }

        static Type FindType(string name)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            try { assemblies.Add(Assembly.Load("Game")); } catch (IOException) { }
            return assemblies.Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"))
                .SelectMany(a => a.GetTypes()).First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        static void Set(Component c, string member, JToken value, GameObject root)
        {
            var type = c.GetType();
            var field = type.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            var prop = field == null ? type.GetProperty(member) : null;
            var memberType = field?.FieldType ?? prop.PropertyType;
            var converted = Convert(value, memberType, root);
            if (field != null) field.SetValue(c, converted);
            else prop.SetValue(c, converted);
        }

        static object Convert(JToken value, Type type, GameObject root)
        {
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = value.Select(v => Convert(v, element, root)).ToList();
                var array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var path = (string)value;
                var go = root.transform.Find(path)?.gameObject ?? Resources.Load<GameObject>(path);
                return type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            if (type == typeof(Vector3)) return Vector(value, Vector3.zero);
            if (type == typeof(Vector2)) return new Vector2((float)value[0], (float)value[1]);
            if (type == typeof(Color)) return new Color((float)value[0], (float)value[1], (float)value[2], (float)value[3]);
            if (type.IsEnum && value.Type == JTokenType.String) return Enum.Parse(type, (string)value);
            return value.ToObject(type);
        }
    }

    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Cloner.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, settings);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// All preferences are strings kept in one JSON file, at the path in the UNITY_PLAYERPREFS
        /// environment variable or else PlayerPrefs.json under the local application data folder,
        /// rather than where Unity stores them; the file is read once on first use, and changes
        /// reach it only through Save.
        /// </summary>
        static Dictionary<string, string> values;

        static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlayerPrefs.json");
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    var text = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "";
                    values = JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key) { return Values.TryGetValue(key, out var v) ? v : ""; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var dir = Path.GetDirectoryName(FilePath);
            if (dir != "") Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        internal static void Reset() { values = null; }
    }
}
