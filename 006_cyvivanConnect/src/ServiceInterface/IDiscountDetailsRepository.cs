/*
 * Declares discount lookup: listing all discounts, a try-get by name or id with an out result, and
 * Clear, which takes no database context.
 */
using ServiceStack.Data;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IDiscountDetailsRepository
    {
        IEnumerable<DiscountDetails> GetAllDiscounts(IOrmLiteDbContext dbContext);
        bool TryGetDiscountByNameOrId(IOrmLiteDbContext dbContext, string nameOrId, out DiscountDetails discountDetails);
        void Clear();
    }
}
