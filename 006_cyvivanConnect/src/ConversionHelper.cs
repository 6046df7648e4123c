/*
 * Supplies UTF-8 string encoding and a tolerant greater-than test for doubles, in which a missing
 * comparand always loses and values within 0.001 count as equal.
 */
using System.Text;

namespace cyvivan.Connect {
    public static class ConversionHelper {
        #region StringConversion

        public static byte[] UTF8ToBytes(string value) {
            return Encoding.UTF8.GetBytes(value);
        }

        private const double EPSILON = 0.001;
        /// <summary>
        /// Compare double with another represented as null
        /// </summary>
        public static bool RobustGreaterThan(this double value, double? other) {
            if (!other.HasValue) {
                return true;
            }

            // Example: 1.0005 against 1.0 differs by 0.0005, which is within EPSILON, so the
            // result is false even though 1.0005 is larger.
            if (System.Math.Abs(value - other.Value) <= EPSILON) {
                return false;
            }

            return value > other.Value;
        }
        #endregion
    }
}
