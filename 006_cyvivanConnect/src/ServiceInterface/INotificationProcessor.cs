/*
 * Handles a single INotification and returns nothing to the caller.
 */
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface
{
    public interface INotificationProcessor
    {
        void HandleNotification(INotification message);
    }
}
