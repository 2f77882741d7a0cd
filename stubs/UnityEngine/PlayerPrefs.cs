// Stand-in for Unity's UnityEngine.PlayerPrefs (plain, headless): <persistentDataPath>/playerprefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every value in one JSON file under Application.persistentDataPath, read on first use
    /// and held in store until Forget drops it. Unlike Unity, which writes to disk only on Save or
    /// quit, each Set here rewrites the whole file at once.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>The file's shape: one map per value type.</summary>
        private class Store
        {
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }

        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Store Data
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                return store;
            }
        }

        internal static void Forget() { store = null; }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true })); }

        private static void Remove(string key)
        {
            Data.strings.Remove(key);
            Data.ints.Remove(key);
            Data.floats.Remove(key);
        }

        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; Save(); }
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }

        public static bool HasKey(string key) { return Data.strings.ContainsKey(key) || Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key); }
    }
}
