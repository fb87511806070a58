// Stands in for UnityEngine.Time: frame clock, scaled and unscaled (advanced by EngineHost.Frame).
namespace UnityEngine
{
    public class Time
    {
        internal static double now, unow, fixedAcc;
        internal static float dt, sdt;
        internal static bool inFixed;

        public static float deltaTime { get { return inFixed ? fixedDeltaTime : sdt; } }
        public static float unscaledDeltaTime { get { return dt; } }
        public static float timeScale { get; set; } = 1f;
        public static float time { get { return (float)now; } }
        public static float unscaledTime { get { return (float)unow; } }
        public static float realtimeSinceStartup { get { return (float)unow; } }
        /// <summary>
        /// Fixed at 0.02 with no setter; Unity's value defaults to 0.02 but can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static int frameCount { get; internal set; }

        internal static void Reset() { now = unow = fixedAcc = 0; dt = sdt = 0; inFixed = false; timeScale = 1f; frameCount = 0; }
    }
}
