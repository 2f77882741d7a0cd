// Stand-in for the Java side of Unity's Android bridge (plain, not the real classes): which stand-in type plays
// each Java class that AndroidJavaClass names.
using System;
using System.Collections.Generic;

namespace Android
{
    internal static class JavaClasses
    {
        private static readonly Dictionary<string, Type> ByName = new Dictionary<string, Type>
        {
            { "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
            { "com.privilin.signinplugin.SignIn", typeof(GoogleSignInPlugin) }
        };

        /// <summary>The stand-in type for a Java class name, or null if there is none.</summary>
        internal static Type Find(string className)
        {
            Type type;
            return ByName.TryGetValue(className, out type) ? type : null;
        }
    }
}
