// Stand-in for Unity's UnityEngine.Input, KeyCode and LayerMask (plain, headless): polled state set by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63,
        At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
        Y = 121, Z = 122, LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
        LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310,
        LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317,
        Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
        JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337,
        JoystickButton8 = 338, JoystickButton9 = 339, JoystickButton10 = 340, JoystickButton11 = 341,
        JoystickButton12 = 342, JoystickButton13 = 343, JoystickButton14 = 344, JoystickButton15 = 345,
        JoystickButton16 = 346, JoystickButton17 = 347, JoystickButton18 = 348, JoystickButton19 = 349
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            // Only Unity's built-in layer names are known here, so any user-defined layer gives
            // -1, where Unity returns its index.
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }

    /// <summary>
    /// Keys and mouse buttons, and named controller buttons: held, went down this frame, went up this frame; axes and the
    /// connected controllers as set. Host schedules changes.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static readonly List<(int frame, System.Action change)> scheduled = new List<(int, System.Action)>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        internal static readonly List<string> joysticks = new List<string>();

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>Gravity in the device's axes, in g; lying face up it is (0, 0, -1). Set by Host.Tilt.</summary>
        public static Vector3 acceleration { get; internal set; } = new Vector3(0f, 0f, -1f);

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not set up in its input settings; a set value also comes back at once, with
        /// none of Unity's sensitivity or gravity smoothing.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        /// <summary>
        /// A button name that was never pressed simply gives false here, unlike Unity, which throws
        /// an ArgumentException for a button not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
        public static string[] GetJoystickNames() { return joysticks.ToArray(); }

        /// <summary>Runs the action at the start of the given frame (before the Post queue).</summary>
        internal static void Schedule(int frame, System.Action change) { scheduled.Add((frame, change)); }

        /// <summary>Press in the next frame; release in the frame after, or in the first frame once it was held that many seconds (unscaled).</summary>
        internal static void Press(KeyCode key, System.Action onDown = null, System.Action onUp = null, float seconds = 0f)
        {
            Hold(() => { KeyDown(key); onDown?.Invoke(); }, () => { KeyUp(key); onUp?.Invoke(); }, seconds);
        }

        /// <summary>As Press, for a named (controller) button.</summary>
        internal static void PressButton(string buttonName, float seconds)
        {
            Hold(() => { buttons.Add(buttonName); buttonsDown.Add(buttonName); }, () => { buttons.Remove(buttonName); buttonsUp.Add(buttonName); }, seconds);
        }

        private static void Hold(System.Action goDown, System.Action goUp, float seconds)
        {
            float until = 0f;
            System.Action release = null;
            release = () =>
            {
                if (Time.unscaledTime < until) Schedule(Time.frameCount + 1, release);
                else goUp();
            };
            Schedule(Time.frameCount + 1, () =>
            {
                goDown();
                until = Time.unscaledTime + seconds - 0.001f;
                Schedule(Time.frameCount + 1, release);
            });
        }

        /// <summary>Goes down now (for scheduled changes): held, and down for this frame.</summary>
        internal static void KeyDown(KeyCode key) { down.Add(key); held.Add(key); }

        /// <summary>Goes up now (for scheduled changes): released, and up for this frame.</summary>
        internal static void KeyUp(KeyCode key) { held.Remove(key); up.Add(key); }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
            var due = scheduled.Where(s => s.frame <= Time.frameCount).ToList();
            scheduled.RemoveAll(s => s.frame <= Time.frameCount);
            foreach (var s in due)
            {
                try { s.change(); }
                catch (System.Exception e) { Engine.Report(e); }
            }
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); scheduled.Clear(); axes.Clear(); buttons.Clear(); buttonsDown.Clear(); buttonsUp.Clear(); joysticks.Clear();
            mousePosition = Vector3.zero;
            acceleration = new Vector3(0f, 0f, -1f);
        }
    }
}
