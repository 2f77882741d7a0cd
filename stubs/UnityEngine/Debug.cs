// Stand-in for Unity's UnityEngine.Debug (plain, headless): log lines go to Host.Print.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Host.Print("[log] " + Text(message)); }
        public static void LogWarning(object message) { Host.Print("[warning] " + Text(message)); }
        public static void LogError(object message) { Host.Print("[error] " + Text(message)); }

        /// <summary>`[error] Type: message (at Class.Method)`.</summary>
        public static void LogException(Exception exception)
        {
            // Prints a single line without the stack trace, unlike Unity, which logs the exception
            // together with its stack trace.
            var site = exception.TargetSite;
            var type = site?.DeclaringType;
            string method = site?.Name;
            if (type != null && type.Name.StartsWith("<") && type.DeclaringType != null)
            {
                method = type.Name.Substring(1, type.Name.IndexOf('>') - 1);   // an iterator or lambda: <Name>d__1
                type = type.DeclaringType;
            }
            string at = type == null ? string.Empty : " (at " + type.Name + "." + method + ")";
            Host.Print("[error] " + exception.GetType().Name + ": " + exception.Message + at);
        }
    }
}
