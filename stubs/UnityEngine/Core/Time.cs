// Stand-in for UnityEngine.Time: simulated, deterministic time. Each frame lasts 1/30 s (or 1/captureFramerate)
// times timeScale; the clock advances at the end of EngineLoop.RunFrame. Inside FixedUpdate, time and deltaTime
// are the fixed step's.
namespace UnityEngine
{
    public static class Time
    {
        private const double FrameSeconds = 1.0 / 30.0;

        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static int s_Frame;
        internal static bool s_InFixedStep;

        public static float timeScale { get; set; } = 1f;

        public static int captureFramerate { get; set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        private static double UnscaledFrame => captureFramerate > 0 ? 1.0 / captureFramerate : FrameSeconds;

        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : (float)(UnscaledFrame * timeScale);

        public static float unscaledDeltaTime => (float)UnscaledFrame;

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);

        public static float unscaledTime => (float)s_UnscaledTime;

        /// <summary>
        /// Here this is the simulated unscaled clock, moved on only by Advance, unlike Unity, where
        /// it is real time since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_UnscaledTime;

        public static int frameCount => s_Frame;

        public static int renderedFrameCount => s_Frame;

        internal static void Advance()
        {
            s_Time += UnscaledFrame * timeScale;
            s_UnscaledTime += UnscaledFrame;
            s_Frame++;
        }

        internal static void ResetTime()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_FixedTime = 0;
            s_Frame = 0;
            s_InFixedStep = false;
            timeScale = 1f;
            captureFramerate = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
