// Stand-in for Unity's UnityEngine.Random: System.Random underneath.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public struct State { internal int seed; internal int draws; }
        static int s_Seed = Environment.TickCount;
        static int s_Draws;

        /// <summary>
        /// System.Random is underneath, so one seed gives other numbers than Unity's own generator
        /// would.
        /// </summary>
        public static void InitState(int seed) { s_Seed = seed; s_Draws = 0; s_Random = new System.Random(seed); }
        [Obsolete] public static int seed { get => s_Seed; set => InitState(value); }
        public static State state
        {
            get => new State { seed = s_Seed, draws = s_Draws };
            set { InitState(value.seed); for (int i = 0; i < value.draws; i++) Next(); }
        }

        static double Next() { s_Draws++; return s_Random.NextDouble(); }

        /// <summary>
        /// NextDouble is below 1, so unlike Unity, value and float Range seldom if ever reach their
        /// upper bound.
        /// </summary>
        public static float value => (float)Next();
        public static float Range(float min, float max) => min + (float)Next() * (max - min);
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(Next() * (max - min));
        }
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }
        public static Vector3 onUnitSphere
        {
            get { float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        /// <summary>
        /// This is just rotation's random Euler angles, not spread uniformly like Unity's
        /// rotationUniform.
        /// </summary>
        public static Quaternion rotationUniform => rotation;
        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
