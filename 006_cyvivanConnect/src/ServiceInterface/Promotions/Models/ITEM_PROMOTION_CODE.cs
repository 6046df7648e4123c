/*
 * Maps a row of ITEM_PROMOTION_CODES. Each row is one redeemable code string, tied through
 * PROMOTION_ID to an ITEM_PROMOTION row, with an optional owner and its own validity window.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface.Promotions.Models
{
    [Alias(TABLE_NAME)]
    public class ITEM_PROMOTION_CODE : IHasId<long>
    {
        public const string TABLE_NAME = "ITEM_PROMOTION_CODES";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_PM_CODES_ID_GEN";

        [AutoIncrement]
        [Alias("ID")]
        [Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public long Id { get; set; }

        public long PROMOTION_ID { get; set; }

        public string CODE { get; set; }

        public string OWNER_TYPE { get; set; }

        public string OWNER_ID { get; set; }

        /// <summary>
        /// When set, the code's own dates take precedence over the promotion's dates during
        /// validation.
        /// </summary>
        public DateTime? VALID_FROM { get; set; }

        public DateTime? VALID_TO { get; set; }

        public DateTime? CREATED { get; set; }
    }
}
