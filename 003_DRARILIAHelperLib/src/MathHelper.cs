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
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;

            if (value > max)
                return max;

            return value;
        }
    }
}//NS
