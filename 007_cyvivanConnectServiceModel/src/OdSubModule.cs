/*
 * Holds a sub-module's typed order details together with its pick limits. Its hash code combines
 * only the hashes of OrderDetails, in list order.
 */
#region

using System;
using System.Collections.Generic;
using cyvivan.Courses;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    public class OdSubModule<TOd, TAtt> : ISubModule where TOd : OrderDetailBase<TOd, TAtt>
        where TAtt : class
    {
        public Int64 Id { get; set; }

        public string SubModuleId { get; set; }

        public string SubModuleName { get; set; }
        public Int32? SubModulePickMin { get; set; }
        public Int32? SubModulePickMax { get; set; }

        public List<TOd> OrderDetails { get; set; }

        /// <summary>
        /// Hashes fold as hash*23 + item hash, so items hashing 5 then 7 give 5*23+7=122, and in
        /// swapped order 7*23+5=166. A list that IsNullOrEmpty reports as empty gives 0, and Id,
        /// the names and the pick limits never affect the result.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;
            if (!OrderDetails.IsNullOrEmpty())
            {
                foreach (var od in OrderDetails)
                {
                    hash = hash*23 + od.GetHashCode();
                }
            }

            return hash;
        }
    }
}
