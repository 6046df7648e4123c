/*
 * Declares per-user push subscription storage: listing, setting from subscription details, and
 * deleting by subscription ids or by user.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IPushSubscriptionsRepository
    {
        List<PUSH_SUBSCRIPTION> GetPushSubscriptions(IOrmLiteDbContext dbContext, GlobalId userId);
        PUSH_SUBSCRIPTION SetPushSubscription(IOrmLiteDbContext dbContext, GlobalId userId, PushSubscriptionDetails pushSubDetails);
        void DeletePushSubscriptionById(IOrmLiteDbContext dbContext, List<long> subIds);
        /// <summary>
        /// subIds defaults to null for deletion by user.
        /// </summary>
        void DeletePushSubscriptionByUser(IOrmLiteDbContext dbContext, GlobalId userId, List<long> subIds = null);
    }
}
