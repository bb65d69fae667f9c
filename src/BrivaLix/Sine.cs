namespace BrivaLix
{
    /// <summary>
    /// Sine easing from a to b as t runs 0 to 1, along a quarter (out) or half (in-out) cosine.
    /// </summary>
    public class Sine
    {
        public Sine()
        {
        }

        public static float EaseOut(float a, float b, float t)
        {
            return _EaseOut(t, a, b - a, 1);
        }

        public static float EaseInOut(float a, float b, float t)
        {
            return _EaseInOut(t, a, b - a, 1);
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
