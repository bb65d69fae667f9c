namespace BrivaLix
{
    /// <summary>
    /// Exponential easing from a to b as t runs 0 to 1; t = 1 gives b exactly.
    /// </summary>
    public class Exponential
    {
        public Exponential()
        {
        }

        public static float EaseOut(float a, float b, float t)
        {
            return _EaseOut(t, a, b - a, 1);
        }

        public static UnityEngine.Vector3 EaseOut(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
        {
            // Eases a 0-to-1 factor once, then scales every axis by it.
            return a + (b - a) * EaseOut(0, 1, t);
        }

        static float _EaseOut(float t, float b, float c, float d)
        {
            return (t == d) ? b + c : c * (-(float)System.Math.Pow(2, -10 * t / d) + 1) + b;
        }
    }
}
