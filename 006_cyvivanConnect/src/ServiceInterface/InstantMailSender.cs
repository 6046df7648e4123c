/*
 * Sends emails and push notifications inline by calling the services' Any methods directly, with
 * no template-name check. Before an email is sent, its data context is serialized as object and
 * deserialized as DataContextType, so the email service receives a value of that type.
 */
#nullable enable

using ServiceStack;
using ServiceStack.Text;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class InstantMailSender : IAsyncEmailSender
    {
        private readonly EmailService _emailService;
        private readonly PushNotificationService _pushNotificationService;
        private readonly IStringSerializer _serializer;

        public InstantMailSender(EmailService emailService, PushNotificationService pushNotificationService,
            IStringSerializer serializer)
        {
            _emailService = emailService;
            _pushNotificationService = pushNotificationService;
            _serializer = serializer;
        }

        public void SendAsync(SendEmail email)
        {
            // If either the serializer or the data context is null, the email is sent unchanged
            // and TrySetSessionSummary is skipped.
            if (_serializer != null && email.DataContext != null)
            {
                object dataContext = _serializer.DeserializeFromString(_serializer.SerializeToString<object>(email.DataContext), email.DataContextType);

                email.DataContext = dataContext;
                // This runs after the replacement, so it acts on the rebuilt object rather than
                // the caller's original.
                email.DataContext.TrySetSessionSummary(out _);
            }

            _emailService.Any(email);
        }

        public void SendAsync(SendPushNotification push)
        {
            _pushNotificationService.Any(push);
        }
    }
}
