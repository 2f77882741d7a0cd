// Stand-in for Unity's UnityEngine.Resources (plain, headless): prefabs registered by the host, blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();

        internal static void Forget()
        {
            built.Clear();
            placeholders.Clear();
        }

        /// <summary>The prefab asset at that path, built once in asset mode; null if none is registered.</summary>
        private static GameObject Prefab(string path)
        {
            if (built.TryGetValue(path, out var go) && go) return go;
            if (!prefabs.TryGetValue(path, out var build)) return null;
            Engine.assetDepth++;
            try { go = build(); }
            finally { Engine.assetDepth--; }
            built[path] = go;
            return go;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>A registered prefab (or its component of that type); for other asset types a blank placeholder; null for an unregistered prefab.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var prefab = Prefab(path);
            if (prefab != null)
            {
                if (systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
                return typeof(Component).IsAssignableFrom(systemTypeInstance) ? prefab.GetComponent(systemTypeInstance) : null;
            }
            // Untyped, art that is not there is an image, which loads as a Texture2D.
            if (systemTypeInstance == typeof(Object)) systemTypeInstance = typeof(Texture2D);
            if (typeof(GameObject).IsAssignableFrom(systemTypeInstance)
                || typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract)
                return null;
            if (!placeholders.TryGetValue((path, systemTypeInstance), out var asset) || !asset)
            {
                asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                placeholders[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        /// <summary>The registered prefabs and assets under that folder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.TrimEnd('/') + "/";
            return prefabs.Keys.Where(k => k.StartsWith(prefix)).Select(Load<T>).Where(a => a != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { loaded = Load(path) }; }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>Every scene object of that type, active or not (assets excluded).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindObjects(typeof(T), true).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindObjects(type, true).ToArray(); }
    }
}
