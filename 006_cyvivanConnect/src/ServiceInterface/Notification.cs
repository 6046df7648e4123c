/*
 * Carries one notification: routing key, header, body, culture, template name and the optional
 * mail to generate.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class Notification : INotification
    {
        public string RoutingKey { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public string Culture { get; set; }
        public string MessageTemplate { get; set; }
        public SendEmail MailGenerationContext { get; set; }
    }
}
