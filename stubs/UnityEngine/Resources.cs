// Stand-in for the Unity engine (headless): Resources over JSON asset files in <app>/Resources/<path>.json
// ({ "type": full type name, "fields": {...} }) plus objects registered in memory by the project's start;
// AssetBundle (no bundle files exist headless); JsonUtility through Newtonsoft with Unity's field rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> s_registeredOrder = new List<string>();
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        private static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        /// <summary>
        /// Asking for a Component type gives null here unless the object stored under the path is
        /// itself that component, while Unity returns the component found on the root of a prefab
        /// stored at that path.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            lock (s_lock)
            {
                if (s_registered.TryGetValue(path, out Object obj) && systemTypeInstance.IsInstanceOfType(obj)) return obj;
                obj = LoadFile(path);
                return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
            }
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        // Everything in the folder and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Normalize(path);
            // Only objects under the folder count: a path naming a single asset gives an empty
            // array here, while Unity's LoadAll returns that one asset.
            bool Inside(string p) => folder.Length == 0 || p.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
            var result = new List<Object>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (s_lock)
            {
                foreach (string p in s_registeredOrder)
                    if (Inside(p) && seen.Add(p) && systemTypeInstance.IsInstanceOfType(s_registered[p])) result.Add(s_registered[p]);
                string dir = Path.Combine(Root, folder);
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                        rel = rel.Substring(0, rel.Length - ".json".Length);
                        if (!seen.Add(rel)) continue;
                        Object obj = LoadFile(rel);
                        if (systemTypeInstance.IsInstanceOfType(obj)) result.Add(obj);
                    }
                }
            }
            return result.ToArray();
        }

        internal static void Register(string path, Object obj)
        {
            path = Normalize(path);
            lock (s_lock)
            {
                if (!s_registered.ContainsKey(path)) s_registeredOrder.Add(path);
                s_registered[path] = obj;
            }
        }

        internal static void Reset()
        {
            lock (s_lock)
            {
                s_registered.Clear();
                s_registeredOrder.Clear();
                s_loaded.Clear();
            }
        }

        private static Object LoadFile(string path)
        {
            if (s_loaded.TryGetValue(path, out Object cached)) return cached;
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            Object obj = null;
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(file));
                string typeName = (string)json["type"];
                Type type = FindType(typeName);
                if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogError("Resources: " + file + " names an unknown asset type '" + typeName + "'");
                    return null;
                }
                obj = (Object)Serializer.CreateInstance(type);
                if (json["fields"] is JObject fields)
                    using (JsonReader reader = fields.CreateReader())
                        JsonSerializer.Create(Serializer.JsonSettings).Populate(reader, obj);
                Serializer.FillDefaults(obj);
                obj.name = Path.GetFileName(path);
            }
            catch (JsonException e)
            {
                Debug.LogError("Resources: cannot read " + file + ": " + e.Message);
                obj = null;
            }
            s_loaded[path] = obj;
            return obj;
        }

        internal static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            if (s_types.TryGetValue(fullName, out Type type) && type != null) return type;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                if ((type = asm.GetType(fullName)) != null) break;
            return s_types[fullName] = type;
        }
    }

    public class AssetBundle : Object
    {
        internal readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public T LoadAsset<T>(string name) where T : Object => m_assets.TryGetValue(name, out Object o) ? o as T : null;
        public Object LoadAsset(string name) => LoadAsset<Object>(name);
        /// <summary>
        /// The argument is ignored and only the bundle itself is marked destroyed; Unity's
        /// Unload(true) also destroys the objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => m_destroyed = true;

        // No bundle files exist headless: completes on the next frame with assetBundle null, as for a missing file.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            Engine.Queue(request, () => Debug.LogError("Unable to open archive file: " + path));
            return request;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // The type is not checked, so this stub tries to build types derived from
            // UnityEngine.Object, while Unity's FromJson rejects them with an exception.
            object obj = JsonConvert.DeserializeObject(json, type, Serializer.JsonSettings);
            Serializer.FillDefaults(obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, Serializer.JsonSettings);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Serializer.JsonSettings);
    }
}
