/*
 * Maps a row of ITEM_PROMOTION_CODE_USAGE. Each row records one redemption of the code with id
 * CODE_ID, against an order, by an owner, with an amount and a time.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface.Promotions.Models
{
    [Alias(TABLE_NAME)]
    public class ITEM_PROMOTION_CODE_USAGE : IHasId<long>
    {
        public const string TABLE_NAME = "ITEM_PROMOTION_CODE_USAGE";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_PM_USE_ID_GEN";

        [AutoIncrement]
        [Alias("ID")]
        [Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public long Id { get; set; }

        public long CODE_ID { get; set; }

        public string OWNER_TYPE { get; set; }

        public string OWNER_ID { get; set; }

        public long ORDER_ID { get; set; }

        /// <summary>
        /// The amount is nullable, so a redemption can be stored without one.
        /// </summary>
        public decimal? REDEEMED_AMOUNT { get; set; }

        public DateTime? REDEEMED_AT { get; set; }

        public string NOTE { get; set; }
    }
}
