/*
 * Sends a batch of push notification messages through a database context and returns a list of
 * results. The cancellation token is optional.
 */
using System.Collections.Generic;
using System.Threading;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IPushNotificationSender
    {
        List<PushNotificationResult> Send(IOrmLiteDbContext dbContext, List<PushNotificationMessage> notifications, CancellationToken ct = default);
    }
}
