// Stand-in for Unity's UnityEngine.Time, for running Rain Cycler without the game.
namespace UnityEngine
{
    // advanced only by Engine.RunFrame; kept in doubles so long runs do not drift
    public static class Time
    {
        internal static double now;
        private static double unscaledNow;
        private static float scale = 1f;

        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }

        internal static void Advance(float seconds)
        {
            if (seconds < 0f) seconds = 0f;
            unscaledDeltaTime = seconds;
            deltaTime = seconds * scale;
            now += deltaTime;
            unscaledNow += seconds;
            frameCount++;
        }

        internal static void Reset()
        {
            now = 0;
            unscaledNow = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
