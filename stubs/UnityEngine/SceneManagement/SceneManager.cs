// Stand-in for Unity's UnityEngine.SceneManagement (plain, headless): scenes are builders registered by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static string active = string.Empty;
        internal static string pending;

        /// <summary>Loaded at the end of the current frame (or of the next Step when called between frames).</summary>
        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pending = sceneName;
        }

        /// <summary>Destroys the scene (not DontDestroyOnLoad objects), builds the next one in loading mode, wakes it.</summary>
        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            foreach (var go in Engine.SceneObjects().Where(o => o.transform.parentValue == null && !o.dontDestroyOnLoad).ToArray())
                Engine.DestroyNow(go);
            active = name;
            Engine.loading = true;
            try { builders[name](); }
            catch (Exception e) { Engine.Report(e); }
            finally { Engine.loading = false; }
            Engine.WakeScene();
            Host.Print("[scene] " + name);
        }
    }
}
