/*
 * Maps a row of the ITEM_PROMOTIONS table, which holds a promotion's name, active flag, validity
 * window, discount settings and usage limits. MapToDto converts the row into the service-model
 * Promotion object.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Promotions.Models
{
    [Alias(TABLE_NAME)]
    public class ITEM_PROMOTION : IHasId<long>
    {
        public const string TABLE_NAME = "ITEM_PROMOTIONS";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_PM_ID_GEN";

        /// <summary>
        /// AutoIncrement generates the key, and the Sequence attribute names the Oracle sequence
        /// that supplies it.
        /// </summary>
        [AutoIncrement]
        [Alias("ID")]
        [Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public long Id { get; set; }
        public string NAME { get; set; }

        public string DESCRIPTION { get; set; }

        public bool ACTIVE { get; set; }

        public DateTime? VALID_FROM { get; set; }

        public DateTime? VALID_TO { get; set; }

        public DiscountType DISCOUNT_TYPE { get; set; }

        public decimal DISCOUNT_RATE { get; set; }

        public bool DISCOUNT_FORCE { get; set; }

        public int? DISCOUNT_FEE_TEMPLATE_ID { get; set; }

        /// <summary>
        /// PromotionValidator enforces this limit and the per-customer limit only when the value is
        /// above zero, so null or zero leaves redemptions unlimited.
        /// </summary>
        public int? USAGE_LIMIT_PER_CODE { get; set; }

        public int? USAGE_LIMIT_PER_CUSTOMER { get; set; }

        public DateTime? CREATED_AT { get; set; }

        public DateTime? MODIFIED_AT { get; set; }

        /// <summary>
        /// Copies every column except CREATED_AT and MODIFIED_AT, and renames
        /// DISCOUNT_FEE_TEMPLATE_ID to FeeTemplateId.
        /// </summary>
        public cyvivan.Connect.ServiceModel.Promotion MapToDto()
        {
            return new cyvivan.Connect.ServiceModel.Promotion
                   {
                       Id = Id,
                       Name = NAME,
                       Description = DESCRIPTION,
                       Active = ACTIVE,
                       ValidFrom = VALID_FROM,
                       ValidTo = VALID_TO,
                       DiscountType = DISCOUNT_TYPE,
                       DiscountRate = DISCOUNT_RATE,
                       DiscountForce = DISCOUNT_FORCE,
                       FeeTemplateId = DISCOUNT_FEE_TEMPLATE_ID,
                       UsageLimitPerCode = USAGE_LIMIT_PER_CODE,
                       UsageLimitPerCustomer = USAGE_LIMIT_PER_CUSTOMER
                   };
        }
    }
}
