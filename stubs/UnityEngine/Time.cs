// Stand-in for Unity's engine (UnityEngine): Time, advanced by the player loop on virtual time.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD, fixedD;
        internal static float dt, udt;
        internal static bool inFixed;
        static int frames;

        public static float time => (float)(inFixed ? fixedD : timeD);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => (float)unscaledD;
        public static float unscaledDeltaTime => udt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => frames;

        internal static double now => timeD;

        internal static void Advance(float d)
        {
            frames++;
            udt = d;
            // No maximumDeltaTime cap here; Unity clamps deltaTime to it.
            dt = d * timeScale;
            timeD += dt;
            unscaledD += d;
        }

        internal static void HostReset()
        {
            timeD = unscaledD = fixedD = 0;
            dt = udt = 0;
            inFixed = false;
            frames = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
