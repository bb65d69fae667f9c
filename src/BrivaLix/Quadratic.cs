/*
 * Eases between two values along a quadratic curve. The public float methods map start a, end b
 * and progress t onto private helpers as (t, start, change b − a, duration 1). The Vector3
 * overloads ease a 0-to-1 scalar and scale the vector difference by it. t is not clamped, so
 * progress outside 0..1 overshoots.
 */
namespace BrivaLix
{
    public class Quadratic
    {
        public Quadratic()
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
            return c * (t /= d) * t + b;
        }

        private static float _EaseOut(float t, float b, float c, float d)
        {
            // Computes c · t · (2 − t), which is steep at the start and flat at the end. For
            // example, t = 0.5 gives −c · 0.5 · (−1.5) = 0.75c above b.
            return -c * (t /= d) * (t - 2) + b;
        }

        private static float _EaseInOut(float t, float b, float c, float d)
        {
            if ((t = t / (d / 2)) < 1) return c / 2 * t * t + b;
            // C# evaluates --t before (t − 2), so both factors use the decremented t. For example,
            // t = 0.5 becomes 1 and then 0, giving −c/2 · (0 − 1) + b = b + c/2, which meets the
            // first branch.
            return -c / 2 * ((--t) * (t - 2) - 1) + b;
        }
    }
}
