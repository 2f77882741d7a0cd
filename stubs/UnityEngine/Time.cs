// Stand-in for Unity's UnityEngine.Time (plain, headless): clocks advanced by Host.Step.
namespace UnityEngine
{
    /// <summary>
    /// The clocks move only through BeginFrame. Unlike Unity, realtimeSinceStartup adds up the
    /// given frame times instead of reading a wall clock.
    /// </summary>
    public static class Time
    {
        internal static double timeDouble, unscaledDouble, realtimeDouble, fixedTimeDouble, fixedAccumulator;
        internal static bool inFixed;
        private static float scaledDelta, unscaledDelta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
        public static float time => (float)(inFixed ? fixedTimeDouble : timeDouble);
        public static float unscaledTime => (float)unscaledDouble;
        /// <summary>Accumulated unscaled frame time, so stepping is deterministic.</summary>
        public static float realtimeSinceStartup => (float)realtimeDouble;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            scaledDelta = dt * timeScale;
            timeDouble += scaledDelta;
            unscaledDouble += dt;
            realtimeDouble += dt;
        }

        internal static void Reset()
        {
            timeDouble = unscaledDouble = realtimeDouble = fixedTimeDouble = fixedAccumulator = 0;
            scaledDelta = unscaledDelta = 0;
            inFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
