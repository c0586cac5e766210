// Stand-in for UnityEngine.Time: frame clock advanced by Host.Step (scaled and unscaled).
namespace UnityEngine
{
    public static class Time
    {
        // Totals in double so that 30 frames of 1/30 s reach 1 s without float drift.
        internal static double s_dTime, s_dUnscaledTime;
        static float s_fTimeScale = 1f;

        public static float time { get { return (float)s_dTime; } }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get { return (float)s_dUnscaledTime; } }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_fTimeScale; }
            set { s_fTimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float fFrameTime)
        {
            unscaledDeltaTime = fFrameTime;
            deltaTime = fFrameTime * s_fTimeScale;
            s_dUnscaledTime += fFrameTime;
            s_dTime += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            s_dTime = s_dUnscaledTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            s_fTimeScale = 1f;
            frameCount = 0;
        }
    }
}
