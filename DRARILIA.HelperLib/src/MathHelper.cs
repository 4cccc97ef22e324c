namespace DRARILIA.HelperLib
{
    /// <summary>
    /// Class provides methods to handle math requirements
    /// </summary>
    public class MathHelper
    {
        /// <summary>
        /// Clamps a value between a min and a max value
        /// </summary>
        /// <param name="value">Value to clamp</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <returns>Returns clamped value</returns>
        public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;

            if (value.CompareTo(max) > 0)
                return max;

            return value;
        }
    }
}//NS
