/*
 * A notification carries a routing key, header, body, culture and message template, plus the
 * SendEmail context used to generate mail.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface INotification
    {
        string RoutingKey { get; }
        string Header { get; }
        string Body { get; }
        string Culture { get; }
        string MessageTemplate { get; }
        SendEmail MailGenerationContext { get; }
    }
}
