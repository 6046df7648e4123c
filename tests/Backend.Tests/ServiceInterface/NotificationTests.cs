/*
 * Wires a NotificationManager to a recording mail sender and a recording processor. It sends one
 * notification through the maintenance service and one directly. Processors must see every routing
 * key in call order, while mail recipients are chosen by their match and exclude patterns.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.ServiceInterface
{
    public class NotificationTests
    {
        [Fact]
        public void AdminNotificationReachesProcessorsAndTheMatchingMailRecipients()
        {
            var mails = new MailRecorder();
            var processor = new ProcessorRecorder();
            // error.mail.save matches ^error\. for the first recipient, and the second recipient's
            // exclude pattern \.mail removes it there. success.booking.log matches only .* for the
            // second recipient.
            var configuration = new ConfigurationManager(null, null, null, null, null)
            {
                Settings = new Settings
                {
                    GlobalOptions = new GlobalOptions { DefaultCulture = "de-DE" },
                    NotificationOptions = new NotificationOptions
                    {
                        MailNotificationRecipients = new List<MailNotificationRecipient>
                        {
                            new MailNotificationRecipient { Email = "errors@example.org", MatchPattern = @"^error\." },
                            new MailNotificationRecipient { Email = "all@example.org", MatchPattern = ".*", ExcludePatterns = new[] { @"\.mail" } },
                        },
                    },
                },
            };
            var manager = new NotificationManager { ConfigurationManager = configuration, EmailSender = mails };
            manager.Subscribe(processor);

            // Sent through the service, the notification becomes a mail with template general.tmpl
            // and the Header as subject, as the expected line shows.
            new MaintenanceDbService { NotificationManager = manager }
                .Any(new SendNotification { RoutingKey = "error.mail.save", Header = "Fehler", Body = "Mail nicht gespeichert" });
            manager.Notify("success.booking.log", new SendEmail { TemplateName = "booking_log.tmpl", DataContext = new GeneralMailContext() });

            Assert.Equal(new List<string> { "error.mail.save", "success.booking.log" }, processor.Keys);
            // The second mail keeps SendEmail's own template; its GeneralMailContext has no
            // Subject, hence the trailing space.
            Assert.Equal(new List<string> { "errors@example.org general.tmpl Fehler", "all@example.org booking_log.tmpl " }, mails.Sent);
        }

        private class MailRecorder : IAsyncEmailSender
        {
            public List<string> Sent { get; } = new List<string>();
            /// <summary>
            /// Records recipient, template and subject in one string. The cast assumes every
            /// DataContext implements IMailContext.
            /// </summary>
            public void SendAsync(SendEmail email) =>
                Sent.Add($"{((IMailContext)email.DataContext).MailTo} {email.TemplateName} {(email.DataContext as GeneralMailContext)?.Subject}");
            /// <summary>
            /// Push notifications are ignored; only mails are checked.
            /// </summary>
            public void SendAsync(SendPushNotification push) { }
        }

        private class ProcessorRecorder : INotificationProcessor
        {
            public List<string> Keys { get; } = new List<string>();
            public void HandleNotification(INotification message) => Keys.Add(message.RoutingKey);
        }
    }
}
