// Stands in for UnityEngine.Random (static random numbers on a System.Random, seedable by InitState).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }
        /// <summary>
        /// Never 1 here, nor float Range's max; Unity includes both ends.
        /// </summary>
        public static float value => (float)s_Rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * (float)s_Rng.NextDouble();
        public static int Range(int min, int max) => max > min ? s_Rng.Next(min, max) : min;
        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_Rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(s_Rng.NextDouble());
                return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
            }
        }
    }
}
