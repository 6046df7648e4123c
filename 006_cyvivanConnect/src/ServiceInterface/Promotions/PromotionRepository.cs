/*
 * Finds a promotion code by its exact text, or a promotion by its id, through the given context's
 * connection. Each Try method returns whether a row was found and outputs null when none was.
 */
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Promotions.Models;

namespace cyvivan.Connect.ServiceInterface.Promotions
{
    /// <summary>
    /// Reads promotions and their codes (tables ITEM_PROMOTIONS and ITEM_PROMOTION_CODES).
    /// </summary>
    public class PromotionRepository
    {
        public bool TryGetCode(IOrmLiteDbContext dbContext, string code, out ITEM_PROMOTION_CODE promotionCode)
        {
            // When several rows share the code, the first one returned is used.
            promotionCode = dbContext.Connection.Select<ITEM_PROMOTION_CODE>(x => x.CODE == code).FirstOrDefault();
            return promotionCode != null;
        }

        public bool TryGetById(IOrmLiteDbContext dbContext, long promotionId, out ITEM_PROMOTION promotion)
        {
            promotion = dbContext.Connection.SingleById<ITEM_PROMOTION>(promotionId);
            return promotion != null;
        }
    }
}
