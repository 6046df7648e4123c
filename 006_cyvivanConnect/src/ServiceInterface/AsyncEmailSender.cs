/*
 * Passes emails and push notifications to the injected local message client through Publish,
 * rejecting any message whose template name is missing. Emails also have TrySetSessionSummary
 * tried on their data context before publishing.
 */
#nullable enable

using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class AsyncEmailSender : IAsyncEmailSender
    {
        private readonly ILocalMessageClient _localMessageClient;

        public AsyncEmailSender(ILocalMessageClient localMessageClient)
        {
            _localMessageClient = localMessageClient;
        }

        /// <summary>
        /// Virtual, so subclasses can replace only the email path; the push overload is not
        /// virtual.
        /// </summary>
        public virtual void SendAsync(SendEmail email)
        {

            // Null, empty and whitespace-only names all count as missing and throw before anything
            // is published.
            if (string.IsNullOrWhiteSpace(email.TemplateName))
                throw new System.ArgumentException("TemplateName missing. Cannot send mail.", nameof(email.TemplateName));

            // The outcome is discarded, so a failed attempt still lets the email be published.
            email.DataContext.TrySetSessionSummary(out _);

            _localMessageClient.Publish(email);
        }

        public void SendAsync(SendPushNotification push)
        {
            if (string.IsNullOrWhiteSpace(push.TemplateName))
                throw new System.ArgumentException("TemplateName missing. Cannot send push notification.", nameof(push.TemplateName));

            _localMessageClient.Publish(push);
        }
    }
}
