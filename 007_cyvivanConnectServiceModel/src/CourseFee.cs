/*
 * Fee data contracts. BasicFee holds the amounts for one person and one quantity. AggregatedFee
 * adds a list of detail fees and the discount applied, and AppliedDiscountInfo bundles that
 * discount with whether it was forced and its source. The ToString overrides print the amounts as
 * a formula: regular fee times quantity, minus reduction and amount paid, plus payment fee, equals
 * total. BasicFee only stores these totals and does not compute them, so whoever fills a fee must
 * keep them consistent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Fee that carries its breakdown in Details, alongside the discount that was applied to it.
    /// </summary>
    [DataContract]
    public class AggregatedFee : CourseFee
    {
        public AggregatedFee() { }


        [DataMember]
        public List<CourseFee> Details { get; set; }


        [DataMember]
        [ApiMember(Name = "AppliedDiscount", IsRequired = true, Description = "Information regarding applied discounts",
        DataType = "DiscountInfo")]
        public AppliedDiscountInfo AppliedDiscount { get; set; }


        /// <summary>
        /// With RegularFee 50, Quantity 3, RegularFeeTotal 150, Reduction 20, AmountPaid 30,
        /// PaymentFee 5 and TotalFee 105, it prints the values in formula order, so the line reads
        /// as the check 150 - 20 - 30 + 5 = 105.
        /// </summary>
        public override string ToString() =>
            $"[AggregatedFee] {RegularFee}(regularfee) x {Quantity}(qty) = {RegularFeeTotal}(regularfeetotal) - {Reduction} (reduction) - {AmountPaid} (amoutpaid) + {PaymentFee} (payment)= {TotalFee}(totalfee)";

    }

    /// <summary>
    /// Plain class without DataContract attributes that records which discount was applied, whether
    /// it was forced and where it came from.
    /// </summary>
    public class AppliedDiscountInfo
    {
        public AppliedDiscountInfo()
        {
        }

        /// <summary>
        /// The enforceDiscount argument is stored in ForceDiscount; the parameterless constructor
        /// leaves all three properties at their defaults.
        /// </summary>
        public AppliedDiscountInfo(DiscountDetails discountDetails, bool enforceDiscount, DiscountSource discountSource)
        {
            DiscountDetails = discountDetails;
            ForceDiscount = enforceDiscount;
            Source = discountSource;
        }

        public DiscountDetails DiscountDetails { get; set; }

        public bool ForceDiscount { get; set; }

        public DiscountSource Source { get; set; }

    }


    /// <summary>
    /// Simple Fee. Contains no Details
    /// Fee for ONE person
    /// </summary>
    [DataContract]
    public class BasicFee : IEquatable<BasicFee>
    {
        [ApiMember(Name = "RegularFee", DataType = "Double?", Description = "Regular fee for single person", IsRequired = true)]
        [DataMember]
        public decimal? RegularFee { get; set; }

        [ApiMember(Name = "Quantity", DataType = "int", Description = "Quantity", IsRequired = true)]
        [DataMember]
        public int Quantity { get; set; }

        /// <summary>
        /// Not derived from RegularFee and Quantity here: with RegularFee 40 and Quantity 2, the
        /// caller must store 80 itself.
        /// </summary>
        [ApiMember(Name = "RegularFeeTotal", DataType = "Double?", Description = "RegularFeeTotal = RegularFee x Quantity. Total fee before reductions", IsRequired = true)]
        [DataMember]
        public decimal? RegularFeeTotal { get; set; }


        [ApiMember(Name = "Reduction", DataType = "double?", Description = "Reduction", IsRequired = true)]
        [DataMember]
        public decimal? Reduction { get; set; }

        /// <summary>
        /// Neither ToString nor Equals includes this value.
        /// </summary>
        [ApiMember(Name = "ReductionPending", DataType = "double?", Description = "Pending reduction", IsRequired = true)]
        [DataMember]
        public decimal? ReductionPending { get; set; }


        [ApiMember(Name = "PaymentFee", IsRequired = true, Description = "Additional fee to penalize certain payment methods (like bank tranfser)", DataType = "double?")]
        [DataMember]
        public decimal? PaymentFee { get; set; }

        [ApiMember(Name = "AmountPaid", DataType = "double?", Description = "Paid amount (e.g. by coupon, epayment, ...)", IsRequired = true)]
        [DataMember]
        public decimal? AmountPaid { get; set; }


        [ApiMember(Name = "AmountPaid", DataType = "double?", Description = "Paid amount (e.g. by coupon, epayment, ...)", IsRequired = true)]
        [DataMember]
        public decimal? TotalFee { get; set; }

        [DataMember]
        [ApiMember(Name = "Condition", IsRequired = true, Description = "Condition for use of fee.",
            DataType = nameof(FeeCondition))]
        public FeeCondition Condition { get; set; }


        [DataMember]
        [ApiMember(Name = "TaxIncluded", IsRequired = true, Description = "Includes taxes.",
            DataType = "List of IncludedTaxInfo")]
        public List<IncludedTaxesInfo> IncludedTaxes { get; set; }

        /// <summary>
        /// Every amount starts at 0 instead of null, so two fresh fees compare equal and print as
        /// zeros; Quantity stays 0, Condition keeps its default and IncludedTaxes stays null.
        /// </summary>
        public BasicFee()
        {
            AmountPaid = default(decimal);
            TotalFee = default(decimal);
            RegularFee = default(decimal);
            RegularFeeTotal = default(decimal);
            Reduction = default(decimal);
            ReductionPending = default(decimal);
            PaymentFee = default(decimal);
        }

        public override string ToString() =>
            $"Fee: {RegularFee}(regularfee) x {Quantity}(qty) = {RegularFeeTotal}(regularfeetotal) - {Reduction} (reduction) - {AmountPaid} (amoutpaid) + {PaymentFee} (payment)= {TotalFee}(totalfee)";



        /// <summary>
        /// Compares only five amounts and ignores RegularFee, Quantity, ReductionPending, Condition
        /// and IncludedTaxes, so 1 x 100 and 2 x 50 with the same totals are equal. Lifted nullable
        /// comparison treats two nulls as equal and null versus 0 as different.
        /// </summary>
        public bool Equals(BasicFee other) =>
                other.TotalFee == TotalFee
                && other.RegularFeeTotal == RegularFeeTotal
                && other.Reduction == Reduction
                && other.PaymentFee == PaymentFee
                && other.AmountPaid == AmountPaid;
    }
}
