// Stand-in for the Unity engine: UnityEngine.Time (fixed 0.02 s frames driven by UnityEngine.Host.PlayLoop; the real-time
// clock advances at least a frame's 0.02 s per frame, as in a player running at 50 frames a second).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        const float kFrame = 0.02f;
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_Time, s_UnscaledTime, s_FixedTime, s_LevelLoadTime;
        static bool s_InFixed;
        static double s_RealOffset, s_FrameStart;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = kFrame;

        public static float deltaTime => s_InFixed ? fixedDeltaTime : kFrame * timeScale;
        public static float unscaledDeltaTime => kFrame;
        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float unscaledTime => s_UnscaledTime;
        public static float fixedTime => s_FixedTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static int frameCount { get; private set; }
        public static bool inFixedTimeStep => s_InFixed;
        public static float realtimeSinceStartup => (float)Real;
        static double Real => s_Clock.Elapsed.TotalSeconds + s_RealOffset;

        internal static void ResetForPlay()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0f;
            frameCount = 0;
            s_InFixed = false;
            timeScale = 1f;
            fixedDeltaTime = kFrame;
        }
        internal static void BeginFixedStep() { s_InFixed = true; }
        internal static void EndFixedStep() { s_InFixed = false; s_FixedTime += fixedDeltaTime; }
        internal static void EndFrame()
        {
            frameCount++;
            s_Time += kFrame * timeScale;
            s_UnscaledTime += kFrame;
            // a frame lasts its 0.02 s on the real-time clock too, however fast the host runs it
            if (Real - s_FrameStart < kFrame) s_RealOffset += kFrame - (Real - s_FrameStart);
            s_FrameStart = Real;
        }
        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }
    }
}
