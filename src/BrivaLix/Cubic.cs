/*
 * Eases between two values along a cubic curve. Each public float method passes progress t, start
 * a, change b − a and a duration of 1 to a private helper in the standard (time, start, change,
 * duration) form. Each Vector3 overload eases 0 to 1 and scales the vector difference by the
 * result. t is not clamped, so values outside 0..1 extrapolate the curve.
 */
namespace BrivaLix
{
    public class Cubic
    {
        public Cubic()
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
            return c * (t /= d) * t * t + b;
        }

        static float _EaseOut(float t, float b, float c, float d)
        {
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }

        static float _EaseInOut(float t, float b, float c, float d)
        {
            // Halving the duration makes t run 0..2, so the first half accelerates and the second
            // half, shifted down by 2, decelerates. For example, t = 0.5 becomes 1, skips the
            // first branch, and gives c/2 · ((−1)³ + 2) + b = b + c/2.
            if ((t = t / (d / 2)) < 1) return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }
    }
}
