/*
 * Extends CourseStatus with fees, a discount flag and description texts for display. It overrides
 * GetHashCode to mix these into the base hash.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseSummary : CourseStatus
    {
        [ApiMember(Name = "RegularFee",
            DataType = "double?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public decimal? RegularFee { get; set; }

        [ApiMember(Name = "ReducedFee",
            DataType = "double?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public decimal? ReducedFee { get; set; }

        [ApiMember(Name = "DiscountApplicable",
            DataType = "bool",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public bool DiscountApplicable { get; set; }

        [ApiMember(Name = "Content",
          DataType = "string",
          Description = "Main description",
          IsRequired = false)]
        [DataMember]
        public string Content { get; set; }

        [ApiMember(Name = "ContentPre",
          DataType = "string",
          Description = "Prefix for main description",
          IsRequired = false)]
        [DataMember]
        public string ContentPre { get; set; }

        [ApiMember(Name = "ContentPost",
          DataType = "string",
          Description = "Postfix for main description",
          IsRequired = false)]
        [DataMember]
        public string ContentPost { get; set; }

        [ApiMember(Name = "ContentType",
          DataType = "string",
          Description = "ContentType for contents",
          IsRequired = false)]
        [DataMember]
        public string ContentType { get; set; }


        /// <summary>
        /// Folds the two fees, DiscountApplicable, Content, ContentPre and ContentPost into
        /// base.GetHashCode() one at a time: multiply the running value by 23, then add the next
        /// member's hash. A missing fee adds 0, and a null text hashes as the empty string, so null
        /// and "" give the same result. With a base hash of 1, no fees and DiscountApplicable false
        /// (hash 0), the steps are 1*23+0 = 23, 23*23+0 = 529 and 529*23+0 = 12167, and then the
        /// three text hashes follow.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((((base.GetHashCode() * 23)
                          + ((RegularFee.HasValue) ? RegularFee.Value.GetHashCode() : 0)) * 23)
                        + ((ReducedFee.HasValue) ? ReducedFee.Value.GetHashCode() : 0)) * 23)
                      + (DiscountApplicable.GetHashCode())) * 23)
                    + ((Content == null) ? String.Empty : Content).GetHashCode()) * 23)
                + ((ContentPre == null) ? String.Empty : ContentPre).GetHashCode()) * 23)
                + ((ContentPost == null) ? String.Empty : ContentPost).GetHashCode();
        }
    }
}
