/*
 * Declares a mail context that exposes a read-only string UserId.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasUserId : IMailContext
    {
        string UserId { get; }
    }
}
