/*
 * Builds a Notification from a routing key, an optional title and body, and an optional mail, then
 * passes it to the manager. The two short forms both lead into the four-argument form, which
 * copies culture and template name from the mail when there is one.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>The forms in which the services raise notifications.</summary>
    public static class NotificationExtensions
    {
        public static void Notify(this INotificationManager manager, string key, SendEmail mail)
        {
            manager.Notify(key, null, null, mail);
        }

        public static void Notify(this INotificationManager manager, string key, string subject, string customerMessage)
        {
            manager.Notify(key, subject, customerMessage, null);
        }

        /// <summary>
        /// With a null mail, Culture and MessageTemplate stay null, and NotificationManager then
        /// mails its general template instead.
        /// </summary>
        public static void Notify(this INotificationManager manager, string key, string title, string body, SendEmail mail = null)
        {
            manager.Notify(new Notification
            {
                RoutingKey = key,
                Header = title,
                Body = body,
                Culture = mail?.Culture,
                MessageTemplate = mail?.TemplateName,
                MailGenerationContext = mail,
            });
        }
    }
}
