using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace HGL
{
    /// <summary>
    /// The app's texts by key (e.g. "lbl_oops"), read from strings.json, which is embedded in this
    /// assembly next to this file.
    /// </summary>
    public static class Localization
    {
        private const string StringsFile = "HGL.strings.json";

        private static Dictionary<string, string> strings;

        /// <summary>
        /// The text for <paramref name="key"/>, or the key itself when there is none (so an empty key
        /// gives an empty text).
        /// </summary>
        public static string GetString(string key)
        {
            if (strings == null)
            {
                strings = LoadStrings();
            }

            string text;
            if (key != null && strings.TryGetValue(key, out text))
            {
                return text;
            }

            return key;
        }

        private static Dictionary<string, string> LoadStrings()
        {
            Assembly assembly = typeof(Localization).Assembly;

            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(StringsFile))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return JsonSerializer.Deserialize<Dictionary<string, string>>(reader.ReadToEnd());
                    }
                }
            }

            UnityEngine.Debug.LogWarning("Localization: " + StringsFile + " is not embedded; keys are shown as they are");
            return new Dictionary<string, string>();
        }
    }
}
