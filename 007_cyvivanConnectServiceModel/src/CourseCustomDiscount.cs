/*
 * Per-course override of one discount. Enable and Force switch its use, AdjustRate decides whether
 * Type and Rate replace the discount's own rate, and AdjustValidity decides whether ValidFrom and
 * ValidTo apply, as the member descriptions state.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseCustomDiscount : ICourseReference
    {
        /// <summary>
        /// Required by ICourseReference but marked IgnoreDataMember, so it is absent from the
        /// serialized form and stays null after deserialization until code sets it.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public string DiscountId { get; set; }

        [ApiMember(Name = "Enable", DataType = "boolean", Description = "Is discount allowed in this course?", IsRequired = true)]
        [DataMember]
        public bool Enable { get; set; }

        [ApiMember(Name = "Force", DataType = "boolean", Description = "Use discount even when fee does not allow for discounts.", IsRequired = true)]
        [DataMember]
        public bool Force { get; set; }

        [ApiMember(Name = "AdjustRate", DataType = "boolean", Description = "Does course have custom rate for discount?", IsRequired = true)]
        [DataMember]
        public bool AdjustRate { get; set; }


        [ApiMember(Name = "Type", DataType = "DiscountType", Description = "New discount type (only used when AdjustRate equals true)." , IsRequired = true)]
        [DataMember]
        public DiscountType Type { get; set; }

        /// <summary>
        /// A decimal, so rates keep exact decimal fractions such as 0.15.
        /// </summary>
        [ApiMember(Name = "Rate", DataType = "double", Description = "New discount rate (only used when AdjustRate equals true.)", IsRequired = true)]
        [DataMember]
        public decimal Rate { get; set; }

        [ApiMember(Name = "AdjustValidity", DataType = "boolean", Description = "Should course override discount validity", IsRequired = false)]
        [DataMember]
        public bool AdjustValidity { get; set; }

        /// <summary>
        /// Nullable, so null means no bound; both dates are carried even when AdjustValidity is
        /// false.
        /// </summary>
        [ApiMember(Name = "ValidFrom", DataType = "DateTime?", Description = "discount is valid from (only used when AdjustValidity equals true.)", IsRequired = false)]
        [DataMember]
        public DateTime? ValidFrom { get; set; }

        [ApiMember(Name = "ValidTo", DataType = "DateTime?", Description = "discount is valid to (only used when AdjustValidity equals true.)", IsRequired = false)]
        [DataMember]
        public DateTime? ValidTo { get; set; }
    }
}
