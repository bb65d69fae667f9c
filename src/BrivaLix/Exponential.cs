namespace BrivaLix
{
    /// <summary>
    /// Exponential easing from a to b as t runs 0 to 1; t = 0 and t = 1 give a and b exactly.
    /// </summary>
    public class Exponential
    {
        public Exponential()
        {
        }

        public static float EaseIn(float a, float b, float t)
        {
            return _EaseIn(t, a, b - a, 1);
        }

        public static float EaseOut(float a, float b, float t)
        {
            return _EaseOut(t, a, b - a, 1);
        }

        public static float EaseInOut(float a, float b, float t)
        {
            return _EaseInOut(t, a, b - a, 1);
        }

        public static UnityEngine.Vector3 EaseIn(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
        {
            // Eases a 0-to-1 factor once, then scales every axis by it.
            return a + (b - a) * EaseIn(0, 1, t);
        }

        public static UnityEngine.Vector3 EaseOut(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
        {
            return a + (b - a) * EaseOut(0, 1, t);
        }

        public static UnityEngine.Vector3 EaseInOut(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
        {
            return a + (b - a) * EaseInOut(0, 1, t);
        }

        static float _EaseIn(float t, float b, float c, float d)
        {
            return (t == 0) ? b : c * (float)System.Math.Pow(2, 10 * (t / d - 1)) + b;
        }

        static float _EaseOut(float t, float b, float c, float d)
        {
            return (t == d) ? b + c : c * (-(float)System.Math.Pow(2, -10 * t / d) + 1) + b;
        }

        static float _EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0) return b;
            if (t == d) return b + c;
            if ((t = t / (d / 2)) < 1) return c / 2 * (float)System.Math.Pow(2, 10 * (t - 1)) + b;
            return c / 2 * (-(float)System.Math.Pow(2, -10 * (t - 1)) + 2) + b;
        }
    }
}
