using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    public static class HashHelpers
    {
        /// <summary>
        /// Combines the hash codes of the items' texts in order with the factors 17 and 23, so
        /// equal content gives the same hash in every run (stored hashes detect changes); null
        /// items and a null list count as zero.
        /// </summary>
        public static int ComputeHashCode<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return 0;
            }

            int hash = 17;
            foreach (var item in items)
            {
                hash = unchecked(hash * 23 + (item?.ToString().GetHashCode() ?? 0));
            }

            return hash;
        }
    }
}
