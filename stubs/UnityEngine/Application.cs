// Stand-in for Unity's UnityEngine.Application, Screen and RuntimePlatform (plain, headless): an Android phone.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isMobilePlatform => true;
        public static bool isPlaying => true;
        /// <summary>The app's package name, as the Android build would set it.</summary>
        public static string identifier => "com.galnovo.app";

        public static void OpenURL(string url) { Host.Print("[url] " + url); }

        /// <summary>$GALNOVO_DATA (read at each access), default &lt;cwd&gt;/userdata; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GALNOVO_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5,
        Landscape = 3
    }

    /// <summary>A 1080x1920 portrait screen; a landscape orientation swaps the sides.</summary>
    public static class Screen
    {
        private static ScreenOrientation current = ScreenOrientation.Portrait;

        public static ScreenOrientation orientation { get => current; set => current = value; }
        private static bool landscape => current == ScreenOrientation.LandscapeLeft || current == ScreenOrientation.LandscapeRight;
        public static int width => landscape ? 1920 : 1080;
        public static int height => landscape ? 1080 : 1920;
    }
}
