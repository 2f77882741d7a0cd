// Stand-in for the engine host (not Unity's API; core part): scenes, prefabs, frames, output and input for launcher and tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Host
    {
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly List<string> output = new List<string>();

        /// <summary>A scene builder (scenes are built in code); run in loading mode by SceneManager.LoadScene.</summary>
        public static void RegisterScene(string name, Action build) { SceneManager.builders[name] = build; }

        /// <summary>A prefab for Resources.Load(path); built once, in asset mode, on first load.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { Resources.prefabs[path] = build; }

        /// <summary>Art at that path that Resources.LoadAll lists: a blank placeholder of the type asked for.</summary>
        public static void RegisterAsset(string path) { Resources.prefabs[path] = () => null; }

        public static string ActiveScene => SceneManager.active;

        /// <summary>Every printed line.</summary>
        public static List<string> Output => output;

        /// <summary>Writes one line to standard output and to Output.</summary>
        public static void Print(string line)
        {
            lock (output) output.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>How many times Reset ran: work started before a Reset delivers nothing after it.</summary>
        internal static int Resets { get; private set; }

        /// <summary>Thread-safe: the action runs on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) { posted.Enqueue(action); }

        internal static void RunPosted()
        {
            int n = posted.Count;
            while (n-- > 0 && posted.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        /// <summary>Runs exactly one frame of dt unscaled seconds.</summary>
        public static void Step(float dt = 1f / 60f) { Engine.Frame(dt); }

        /// <summary>Runs frames in real time (about 60 a second) for that long.</summary>
        public static void Run(double seconds) { RunUntil(() => false, seconds); }

        /// <summary>Runs frames in real time until done() (checked after each frame) or the timeout; returns done().</summary>
        public static bool RunUntil(Func<bool> done, double timeoutSeconds)
        {
            const double frame = 1.0 / 60.0;
            var clock = Stopwatch.StartNew();
            double last = 0, dt = frame;
            while (true)
            {
                Step((float)dt);
                if (done()) return true;
                double wait = last + frame - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                double now = clock.Elapsed.TotalSeconds;
                if (now >= timeoutSeconds) return done();
                dt = now - last;
                last = now;
            }
        }

        /// <summary>For tests: destroys every object and clears the frame state; registrations stay.</summary>
        public static void Reset()
        {
            Resets++;
            Engine.Clear();
            SceneManager.pending = null;
            SceneManager.active = string.Empty;
            while (posted.TryDequeue(out _)) { }
            Time.Reset();
            Input.Reset();
            Screen.orientation = ScreenOrientation.Portrait;
            Resources.Forget();
            PlayerPrefs.Forget();
            EventSystem.current = null;
            lock (output) output.Clear();
        }

        /// <summary>Active scene roots, then DontDestroyOnLoad roots, in creation order (no assets, nothing destroyed, none hidden from the hierarchy).</summary>
        internal static IEnumerable<GameObject> SceneRoots()
        {
            var roots = Engine.SceneObjects().Where(o => o.transform.parentValue == null && (o.hideFlags & HideFlags.HideInHierarchy) == 0).ToList();
            return roots.Where(o => !o.dontDestroyOnLoad).Concat(roots.Where(o => o.dontDestroyOnLoad));
        }

        /// <summary>Presses (next frame) and releases (the frame after) the pointer on an active object of that name.</summary>
        public static bool Touch(string objectName)
        {
            var go = PointerTarget(objectName, out var point);
            if (go == null) return false;
            var data = new PointerEventData(EventSystem.current) { position = point, pressPosition = point, button = PointerEventData.InputButton.Left };
            Input.Press(KeyCode.Mouse0,
                () => { Input.mousePosition = new Vector3(point.x, point.y, 0f); ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler); },
                () => ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler));
            return true;
        }

        /// <summary>Frames over which Drag moves the pointer.</summary>
        private const int DragSteps = 5;

        /// <summary>
        /// Presses the pointer on an active object of that name (next frame), moves it in DragSteps equal steps over
        /// the following frames to the screen point, sending the object OnBeginDrag (with the first step) and OnDrag
        /// (each step, with position and delta), and releases it in the frame after that: OnPointerUp, then
        /// OnEndDrag, as Unity's input module orders them. Input.mousePosition follows the pointer.
        /// </summary>
        public static bool Drag(string objectName, float screenX, float screenY)
        {
            var go = PointerTarget(objectName, out var start);
            if (go == null) return false;
            var end = new Vector2(screenX, screenY);
            var data = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, button = PointerEventData.InputButton.Left };
            int first = Time.frameCount + 1;
            Input.Schedule(first, () =>
            {
                Input.KeyDown(KeyCode.Mouse0);
                Input.mousePosition = start;
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            });
            for (int step = 1; step <= DragSteps; step++)
            {
                var at = start + (end - start) * ((float)step / DragSteps);
                bool begin = step == 1;
                Input.Schedule(first + step, () =>
                {
                    data.delta = at - data.position;
                    data.position = at;
                    Input.mousePosition = at;
                    if (begin) ExecuteEvents.Execute(go, data, ExecuteEvents.beginDragHandler);
                    ExecuteEvents.Execute(go, data, ExecuteEvents.dragHandler);
                });
            }
            Input.Schedule(first + DragSteps + 1, () =>
            {
                Input.KeyUp(KeyCode.Mouse0);
                data.delta = Vector2.zero;
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(go, data, ExecuteEvents.endDragHandler);
            });
            return true;
        }

        /// <summary>An active object of that name and its screen point (UI objects: their position; others: through the main camera).</summary>
        private static GameObject PointerTarget(string objectName, out Vector2 point)
        {
            var go = Engine.SceneObjects().FirstOrDefault(o => o.m_name == objectName && o.activeInHierarchy);
            point = Vector2.zero;
            if (go == null) return null;
            var cam = Camera.main;
            point = go.transform is RectTransform || cam == null ? go.transform.position : cam.WorldToScreenPoint(go.transform.position);
            return go;
        }

        /// <summary>
        /// Tilts the device so that gravity, in g along its x and y axes, is (x, y); z is what is left of 1 g, facing up
        /// (Tilt(0, 0) is the device lying face up). Input.acceleration has it from now on.
        /// </summary>
        public static void Tilt(float x, float y)
        {
            Input.acceleration = new Vector3(x, y, -Mathf.Sqrt(Mathf.Max(0f, 1f - x * x - y * y)));
        }

        /// <summary>The key goes down in the next frame and up in the frame after, or once held that many seconds.</summary>
        public static void Key(KeyCode key, float seconds = 0f) { Input.Press(key, seconds: seconds); }

        /// <summary>Input.GetAxis(name) gives the value from now on (e.g. "Mouse ScrollWheel", "HorizontalAxis").</summary>
        public static void Axis(string name, float value) { Input.axes[name] = value; }

        /// <summary>The named button (Input.GetButton*) goes down in the next frame and up as a key does.</summary>
        public static void Button(string name, float seconds = 0f) { Input.PressButton(name, seconds); }

        /// <summary>Connects a game controller: Input.GetJoystickNames() reports its name from now on.</summary>
        public static void Controller(string name) { Input.joysticks.Add(name); }
    }
}
