using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Arguments for tax reate service.
    /// </summary>
    public class ComputeFeeOptions
    {
        /// <summary>
        /// flags evaluation of discounts
        /// </summary>
        public bool DiscountsEnabled { get; }

        /// <summary>
        /// date into discount evaluation for an order.
        /// </summary>
        public DateTime? DiscountEvaluationDate { get; }

        /// <summary>
        /// Rounding applied when fees are computed; defaults to FeesRoudingMode.Default when the
        /// caller passes none.
        /// </summary>
        public FeesRoudingMode RoundingMode { get; }

        /// <summary>
        /// list of discounts being applied
        /// </summary>
        public List<DiscountDetails> Discounts { get; }
                
        /// <summary>
        /// All values are fixed at construction; the properties have no setters, so build a new
        /// instance to change any of them.
        /// </summary>
        public ComputeFeeOptions(
            bool discountsEnabled,
            DateTime? discountEvaluationDate,
            FeesRoudingMode roundingMode = FeesRoudingMode.None,
            List<DiscountDetails> allDiscounts = null)
        {
            DiscountsEnabled = discountsEnabled;
            DiscountEvaluationDate = discountEvaluationDate;
            RoundingMode = roundingMode;
            // Stored as passed, without copying; null when no discount list is supplied.
            Discounts = allDiscounts;
        }

    }
}
