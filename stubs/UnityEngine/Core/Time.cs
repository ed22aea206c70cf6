// Stand-in for Unity's UnityEngine.Time: the clock of EngineLoop, advancing a fixed frame step scaled by timeScale;
// realtimeSinceStartup follows the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_LevelLoadTime, s_FixedTime;
        internal static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float smoothDeltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale
        {
            get => s_TimeScale;
            set { if (value < 0f) Debug.LogError("Time.timeScale can't be negative"); else s_TimeScale = value; }
        }
        public static int frameCount => s_FrameCount;
        // Real time: the wall clock since start (or Reset), never behind the frames' unscaled time, so that both
        // code blocking on it and code stepping frames against it move on.
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        public static double realtimeSinceStartupAsDouble => System.Math.Max(s_Clock.Elapsed.TotalSeconds, s_UnscaledTime);
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;

        internal static void Advance(float frameSeconds)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = frameSeconds;
            s_DeltaTime = frameSeconds * s_TimeScale;
            s_UnscaledTime += frameSeconds;
            s_Time += s_DeltaTime;
            s_FixedTime = s_Time;
        }
        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_LevelLoadTime = s_FixedTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_Clock.Restart();
            fixedDeltaTime = 0.02f;
        }
    }
}
