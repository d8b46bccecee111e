// Stand-in for the Unity engine (headless): Time. A frame is 1/30 s of unscaled time; game time is scaled.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 1f / 30f;
        internal static double s_time;
        internal static double s_fixedTime;
        internal static double s_unscaledTime;
        internal static bool s_inFixedStep;
        private static float s_deltaTime;
        private static float s_unscaledDeltaTime;
        private static float s_timeScale = 1f;

        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        /// <summary>
        /// This is the same frame-stepped unscaled clock, advanced by 1/30 s each frame, not the
        /// wall-clock time Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static float fixedTime => (float)s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            s_unscaledDeltaTime = FrameLength;
            s_unscaledTime += FrameLength;
            s_deltaTime = FrameLength * s_timeScale;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_time = s_fixedTime = s_unscaledTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_inFixedStep = false;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
