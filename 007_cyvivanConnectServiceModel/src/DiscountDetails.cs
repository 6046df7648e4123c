/*
 * Holds one discount as a data contract: its kind, rate, justification, validity window, status,
 * review flag and an optional fee template id. Clone copies every declared property into a new
 * instance, including Internal, which serialization leaves out.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class DiscountDetails:ICloneable<DiscountDetails>
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DiscountType Type { get; set; }

        [DataMember]
        public decimal Rate { get; set; }

        [DataMember]
        public string Justification { get; set; }

        [DataMember]
        public DateTime? ValidFrom { get; set; }

        [DataMember]
        public DateTime? ExpiresAt { get; set; }

        [DataMember]
        public DiscountStatus Status { get; set; }

        [DataMember]
        public bool? PendingReview { get; set; }

        /// <summary>
        /// Excluded from serialization, so a serialize/deserialize round trip drops it, while Clone
        /// keeps it.
        /// </summary>
        [IgnoreDataMember]
        public bool Internal { get; set; }

        [DataMember] [ApiMember(Name = nameof(FeeTemplateId), IsRequired = true, Description = "Save discount into own fee records with given template id.", DataType = DataTypes.Int + "?")] public int? FeeTemplateId { get; set; }

        #region Implementation of ICloneable<DiscountDetails>

        /// <summary>
        /// Copies the properties one by one. Any property added to the class must also be added
        /// here, or clones will not carry it.
        /// </summary>
        public DiscountDetails Clone()
        {
            return new DiscountDetails()
            {
                Id = Id ,
                Type = Type ,
                Rate = Rate,
                Justification = Justification,
                ValidFrom = ValidFrom,
                ExpiresAt = ExpiresAt,
                Status = Status,
                FeeTemplateId = FeeTemplateId,
                Internal = Internal,
                PendingReview = PendingReview
            };
        }

        #endregion

        /// <summary>
        /// With Id "D1", Justification "Staff" and Rate 10, the result starts "D1-Staff (10, " and
        /// ends with the Type's text and a closing parenthesis.
        /// </summary>
        [PublicAPI]
        public override string ToString() => $"{Id}-{Justification} ({Rate}, {Type})";
    }
}
