/*
 * Extends INotificationProcessor with sending a SendInternalChatMessage request as an internal
 * notification.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ILocalNotificationProcessor : INotificationProcessor
    {
        void SendInternalNotification(SendInternalChatMessage req);
    }
}
