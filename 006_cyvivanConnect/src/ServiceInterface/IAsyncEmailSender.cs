/*
 * Declares void send calls for emails and push notifications, so callers get no result.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public interface IAsyncEmailSender
{
	void SendAsync(SendEmail email);

	void SendAsync(SendPushNotification push);
}
