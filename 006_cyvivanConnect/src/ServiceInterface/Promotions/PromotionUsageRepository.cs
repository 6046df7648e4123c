/*
 * Counts redemptions of a promotion code, either overall or for one owner, and inserts one usage
 * row for each code redeemed in an order, all through the given context's connection.
 */
using System;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Promotions.Models;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Promotions
{
    /// <summary>
    /// Counts and records redemptions of promotion codes (table ITEM_PROMOTION_CODE_USAGE).
    /// </summary>
    public class PromotionUsageRepository
    {
        public long GetUsagePerCodeId(IOrmLiteDbContext dbContext, long codeId)
        {
            return dbContext.Connection.Count<ITEM_PROMOTION_CODE_USAGE>(x => x.CODE_ID == codeId);
        }

        public long GetUsagePerCodeIdAndUserId(IOrmLiteDbContext dbContext, long codeId, string ownerId)
        {
            return dbContext.Connection.Count<ITEM_PROMOTION_CODE_USAGE>(x => x.CODE_ID == codeId && x.OWNER_ID == ownerId);
        }

        /// <summary>
        /// Records one redemption per promotion code of the order, owned by its user account.
        /// </summary>
        public void MarkPromotionUsage(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            // Safe() lets an order without redeemed promotions insert nothing; a code listed twice
            // yields two rows.
            foreach (var code in order.RedeemedPromotions.Safe())
            {
                // Each row stores the owner as type code plus local id, the numeric order id in
                // ORDER_ID and the order's text id in NOTE, stamped with local time.
                dbContext.Connection.Insert(new ITEM_PROMOTION_CODE_USAGE
                {
                    CODE_ID = code.CodeId,
                    OWNER_TYPE = order.UserAccountId.TypeCode,
                    OWNER_ID = order.UserAccountId.LocalId,
                    ORDER_ID = order.Id,
                    REDEEMED_AT = DateTime.Now,
                    NOTE = order.OrderId
                });
            }
        }
    }
}
