namespace DV.SpriteToolkit
{
    /// <summary>
    /// Easing curves from <c>start</c> (at value 0) to <c>end</c> (at value 1).
    /// </summary>
    public static class EasingFunction
    {
        /// <summary>
        /// Quadratic ease in: starts slowly, e.g. from 0 to 1 gives 0.25 at value 0.5.
        /// </summary>
        public static float EaseInQuad(float start, float end, float value)
        {
            end -= start;
            return end * value * value + start;
        }

        /// <summary>
        /// Quadratic ease out: ends slowly, e.g. from 0 to 1 gives 0.75 at value 0.5.
        /// </summary>
        public static float EaseOutQuad(float start, float end, float value)
        {
            end -= start;
            return -end * value * (value - 2f) + start;
        }
    }
}
