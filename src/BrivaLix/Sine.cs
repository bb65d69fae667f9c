namespace BrivaLix
{
    /// <summary>
    /// Sine easing from a to b as t runs 0 to 1, along a quarter (in, out) or half (in-out) cosine.
    /// </summary>
    public class Sine
    {
        public Sine()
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
            return -c * (float)System.Math.Cos(t / d * (System.Math.PI / 2)) + c + b;
        }

        static float _EaseOut(float t, float b, float c, float d)
        {
            return c * (float)System.Math.Sin(t / d * (System.Math.PI / 2)) + b;
        }

        static float _EaseInOut(float t, float b, float c, float d)
        {
            return -c / 2 * ((float)System.Math.Cos(System.Math.PI * t / d) - 1) + b;
        }
    }
}
