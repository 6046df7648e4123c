/*
 * Outcome of a push notification: Unknown, Success, Error or Unsubscribe.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum PushNoticationResult
    {
        Unknown,
        Success,
        Error,
        Unsubscribe
    }
}
