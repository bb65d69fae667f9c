/*
 * Eases between two values along a quartic curve. Each public float method hands progress t, start
 * a, change b − a and duration 1 to a private (time, start, change, duration) helper. Each Vector3
 * overload eases 0 to 1 and scales b − a by the result. Progress is not clamped, so t outside 0..1
 * extrapolates.
 */
namespace BrivaLix
{
    public class Quartic
    {
        public Quartic()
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

        private static float _EaseIn(float t, float b, float c, float d)
        {
            return c * (t /= d) * t * t * t + b;
        }
        private static float _EaseOut(float t, float b, float c, float d)
        {
            // Shifting t to t − 1 makes the fourth power fall from 1 to 0. At t = 0 the result is
            // −c · (1 − 1) + b = b, and at t = 1 it is −c · (0 − 1) + b = b + c.
            return -c * ((t = t / d - 1) * t * t * t - 1) + b;
        }

        private static float _EaseInOut(float t, float b, float c, float d)
        {
            if ((t = t / (d / 2)) < 1) return c / 2 * t * t * t * t + b;
            // Past the midpoint t lies in 1..2; subtracting 2 makes it −1..0. At t = 1 this gives
            // −c/2 · (1 − 2) + b = b + c/2, matching the first branch.
            return -c / 2 * ((t -= 2) * t * t * t - 2) + b;
        }
    }
}
