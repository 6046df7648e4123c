using System.Runtime.Serialization;
using System;
using ServiceStack;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Details a promotion that offers special discounts for registration in courses.
    /// </summary>
    [DataContract]
    public class Promotion
    {
        /// <summary>
        /// ValidFrom and ValidTo are nullable although the API marks them required. They must be
        /// UTC, because comparing them with local times shifts the validity window by the offset. A
        /// null UsageLimitPerCode or UsageLimitPerCustomer leaves that limit unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "id", DataType = "long")]
        public long Id { get; set; }

        /// <summary>
        /// The name of the promotion
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Name", IsRequired = true, Description = "name", DataType = "string")]
        public string Name { get; set; }

        /// <summary>
        /// A description
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Description", IsRequired = true, Description = "Description", DataType = "string")]
        public string Description { get; set; }

        /// <summary>
        /// Whether this promotion can be used by customers
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Active", IsRequired = true, Description = "active", DataType = "bool")]
        public bool Active { get; set; }

        /// <summary>
        /// PPlease use UTC DateTime and no local times.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ValidFrom", IsRequired = true, Description = "Start date of promotion", DataType = "DateTime?")]
        public DateTime? ValidFrom { get; set; }

        /// <summary>
        /// PPlease use UTC DateTime and no local times.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ValidTo", IsRequired = true, Description = "End date of promotion", DataType = "DateTime?")]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// We have a choice between points, percent and flat
        /// </summary>
        [ApiMember(Name = "Type", DataType = "DiscountType", Description = "New discount type (only used when AdjustRate equals true).", IsRequired = true)]
        [DataMember]
        public DiscountType DiscountType { get; set; }

        /// <summary>
        /// DiscountRate is decimal although the API description says double. Its meaning depends on
        /// DiscountType, which can be points, percent or flat, so a value of 10 reads as ten
        /// percent or as a flat amount of 10.
        /// </summary>
        [ApiMember(Name = "Rate", DataType = "double", Description = "New discount rate", IsRequired = true)]
        [DataMember]
        public decimal DiscountRate { get; set; }

        /// <summary>
        /// If false course orders can be created without discount. E.g. registration waiting list orders
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DiscountForce", IsRequired = true, Description = "Force usage of promotion discount even if discount would otherwise be not applicable.", DataType = "bool")]
        public bool DiscountForce { get; set; }

        /// <summary>
        /// Optional id of fee record that is to be used as merge source
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FeeTemplateId", IsRequired = true, Description = "Id of fee record that should be used as template for new records", DataType = "int")]
        public int? FeeTemplateId { get; set; }

        /// <summary>
        /// Number of allowed usages for promotion codes (if codes are given)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UsageLimitPerCode", IsRequired = true, Description = "Usage limit per code", DataType = "int?")]
        public int? UsageLimitPerCode { get; set; }

        /// <summary>
        /// Number of allowed usages promotion codes since account creation
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UsageLimitPerCustomer", IsRequired = true, Description = "Usage limit per customer (requires login)", DataType = "int?")]
        public int? UsageLimitPerCustomer { get; set; }

    }
}
