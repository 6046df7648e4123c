/*
 * Decides whether a promotion code may be redeemed by a given owner, and if so returns a
 * PromotionCode naming the code and its promotion. Validate looks up the code row, then its parent
 * promotion. It then checks the validity window, the per-code usage limit and the per-customer
 * usage limit, in that order. It stops at the first failure, logging a warning and throwing an
 * exception. All lookups and usage counts go through the two repositories, using the caller's
 * database context.
 */
using cyvivan.Connect.ServiceInterface.Promotions.Models;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface.Promotions
{
    public class PromotionValidator
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(PromotionValidator));
        private readonly PromotionRepository _promotionRepository;
        private readonly PromotionUsageRepository _promotionUsageRepository;

        public PromotionValidator(PromotionUsageRepository promotionUsageRepository,
            PromotionRepository promotionRepository)
        {
            _promotionUsageRepository = promotionUsageRepository;
            _promotionRepository = promotionRepository;
        }

        public PromotionCode Validate(IOrmLiteDbContext dbContext, string code, GlobalId ownerId)
        {
            // A blank or whitespace-only code is rejected before any database access.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new cyvivanConnectArgumentMissingException(nameof(code));
            }

            if (!_promotionRepository.TryGetCode(dbContext, code, out ITEM_PROMOTION_CODE promotionCode))
            {
                s_log.Warn($"Promotion code {code} not found.");
                throw new NotFoundException(Localization.Promotions.CodeNotFound.Fmt(code));
            }

            // If the code's PROMOTION_ID points at no promotion row, the code is reported as not
            // found rather than as invalid.
            if (!_promotionRepository.TryGetById(
                dbContext, promotionCode.PROMOTION_ID, out ITEM_PROMOTION promotion))
            {
                s_log.Warn($"Promotion (id={promotionCode.PROMOTION_ID}) for code '{code}' not found!");
                throw new NotFoundException(Localization.Promotions.PromotionNotFoundForCode.Fmt(code));
            }

            //validate time constraint
            var validFrom = promotionCode.VALID_FROM ?? promotion.VALID_FROM;
            // The start comes from the code's VALID_FROM when set, otherwise from the promotion's,
            // so a code can start later than its promotion. The comparison uses local time, and a
            // null start never blocks.
            if (validFrom.HasValue && System.DateTime.Now < validFrom)
            {
                s_log.Warn($"Promotion code '{code}' not valid yet ({validFrom}).");
                throw new cyvivanConnectArgumentException(Localization.Promotions.PromotionNotStartedYetBody.Fmt(code, validFrom));
            }

            var validTo = promotionCode.VALID_TO ?? promotion.VALID_TO;
            // The end bound is resolved the same way. A moment exactly equal to validTo still
            // passes, because the test is strictly greater-than.
            if (validTo.HasValue && System.DateTime.Now > validTo)
            {
                s_log.Warn($"Promotion code '{code}' expired at {validTo}.");
                throw new cyvivanConnectArgumentException(Localization.Promotions.PromotionExpiredBody.Fmt(code, validTo));
            }

            // validate usage limit per code
            if (promotion.USAGE_LIMIT_PER_CODE > 0)
            {
                // A null or non-positive limit skips this block, because a lifted comparison with
                // null is false. The count is looked up by code id alone. For example, a limit of
                // 1 with one recorded use gives 1 >= 1, so the code is rejected.
                var usagePerCode = _promotionUsageRepository.GetUsagePerCodeId(dbContext, promotionCode.Id);
                if (usagePerCode >= promotion.USAGE_LIMIT_PER_CODE)
                {
                    s_log.Warn(
                        $"Promotion code '{code}' has already been redeemed {usagePerCode} time(s) per customer.");
                    throw new cyvivanConnectArgumentException(Localization.Promotions.CodeAlreadyRedeemed.Fmt(code));
                }
            }

            // validate usage limit per customer
            if (promotion.USAGE_LIMIT_PER_CUSTOMER > 0)
            {
                // An empty or temporary owner id is refused before any per-customer count is read.
                if (ownerId.IsEmpty() || ownerId.IsTmpId())
                {
                    s_log.Warn($"Promotion code '{code}' can only be used by logged-in users.");
                    throw new cyvivanConnectArgumentException(Localization.Promotions.CodeRequiresLogin.Fmt(code));
                }

                // The count is looked up by code id and the owner's LocalId. For example, a limit
                // of 2 passes with one prior use and fails with two.
                var usagePerCustomer = _promotionUsageRepository.GetUsagePerCodeIdAndUserId(
                    dbContext, promotionCode.Id, ownerId.LocalId);
                if (usagePerCustomer >= promotion.USAGE_LIMIT_PER_CUSTOMER)
                {
                    s_log.Warn(
                        $"Promotion code '{code}' has already been redeemed {usagePerCustomer} time(s) per customer.");
                    throw new cyvivanConnectArgumentException(Localization.Promotions.CodeAlreadyRedeemed.Fmt(code));
                }
            }

            // Reached only when every check has passed; the result carries ids and names, not
            // discount details.
            return new PromotionCode
                   {
                PromotionId = promotion.Id, 
                PromotionName = promotion.NAME, 
                CodeId = promotionCode.Id, 
                Code = promotionCode.CODE
            };
        }
    }
}
