// Stand-in for the Unity engine (headless): PlayerPrefs kept in <persistentDataPath>/playerprefs.json,
// read on first use, written on Save (and when the player quits).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Every read and write takes this lock, so calls from any thread share one cache, whereas
        /// Unity's PlayerPrefs may only be called on the main thread.
        /// </summary>
        private static readonly object s_lock = new object();
        private static Dictionary<string, object> s_values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                string path = FilePath;
                if (!File.Exists(path)) return s_values;
                try
                {
                    foreach (var pair in JObject.Parse(File.ReadAllText(path)))
                    {
                        JToken v = pair.Value;
                        if (v.Type == JTokenType.Integer) s_values[pair.Key] = (int)(long)v;
                        else if (v.Type == JTokenType.Float) s_values[pair.Key] = (float)(double)v;
                        else if (v.Type == JTokenType.String) s_values[pair.Key] = (string)v;
                    }
                }
                catch (JsonException e)
                {
                    Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
                }
                return s_values;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (s_lock) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        private static void Set(string key, object value)
        {
            lock (s_lock) Values[key] = value;
        }

        public static bool HasKey(string key) { lock (s_lock) return Values.ContainsKey(key); }
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void DeleteKey(string key) { lock (s_lock) Values.Remove(key); }
        public static void DeleteAll() { lock (s_lock) Values.Clear(); }

        public static void Save()
        {
            lock (s_lock)
            {
                var json = new JObject();
                foreach (var pair in Values) json[pair.Key] = JToken.FromObject(pair.Value);
                File.WriteAllText(FilePath, json.ToString(Formatting.Indented));
            }
        }

        // Drops the cache: the next use reads the file of the current persistentDataPath.
        internal static void Reset()
        {
            lock (s_lock) s_values = null;
        }
    }
}
