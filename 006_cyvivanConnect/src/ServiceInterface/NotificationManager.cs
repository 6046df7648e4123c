/*
 * Sends each notification to every subscribed observer, then mails it to configured recipients
 * whose patterns match the routing key. Subscribe stores observers in one locked list; processors
 * are wrapped in ProcessorObserver, whose filter decides per key whether the processor is called.
 * Notify copies the list under the lock and runs the observers on that copy. Both the
 * local-processor filter and SendMails read NotificationOptions on every notification, so settings
 * changes apply to the next one. Dispose empties the list and completes each observer once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Hands each notification to its subscribers (the INotificationProcessors, e.g. SlackNotifier;
    /// a local message system processor only for the keys NotificationOptions lets through) and
    /// mails it to the NotificationOptions.MailNotificationRecipients whose patterns match the
    /// routing key: the notification's mail, else a general mail with header and body. A failing
    /// subscriber or mail is logged and does not stop the others.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(NotificationManager));
        /// <summary>
        /// Subscribe, the unsubscribe actions, Notify and Dispose all touch this list only while
        /// holding a lock on it.
        /// </summary>
        private readonly List<IObserver<INotification>> _observers = new List<IObserver<INotification>>();

        public IConfigurationManager ConfigurationManager { get; set; }
        public IAsyncEmailSender EmailSender { get; set; }

        public IDisposable Subscribe(IObserver<INotification> observer)
        {
            lock (_observers)
                _observers.Add(observer);
            // The handle removes this observer; List.Remove drops only the first equal entry, so
            // an observer subscribed twice needs two handles disposed.
            return new Unsubscriber(() => { lock (_observers) _observers.Remove(observer); });
        }

        public IDisposable Subscribe(INotificationProcessor processor)
        {
            // Local processors are gated by settings read at each notification, not at
            // subscription: SendNotificationsToLocalMessageSystem must be true and the key must
            // pass the match, include and exclude patterns. Every other processor accepts all
            // keys.
            if (processor is ILocalNotificationProcessor)
                return Subscribe(new ProcessorObserver(processor, key =>
                {
                    var options = ConfigurationManager?.Settings?.NotificationOptions;
                    return options?.SendNotificationsToLocalMessageSystem == true
                           && Matches(key, options.SendNotificationsToLocalMessageSystemMatchPattern,
                               options.SendNotificationsToLocalMessageSystemIncludePatterns,
                               options.SendNotificationsToLocalMessageSystemExcludePatterns);
                }));
            return Subscribe(new ProcessorObserver(processor, key => true));
        }

        public void Notify(INotification message)
        {
            IObserver<INotification>[] observers;
            // Observers run on this snapshot outside the lock, so a handler that subscribes or
            // unsubscribes does not change the array being iterated.
            lock (_observers)
                observers = _observers.ToArray();
            foreach (var observer in observers)
            {
                try
                {
                    observer.OnNext(message);
                }
                catch (Exception ex)
                {
                    s_log.Warn($"Notification '{message.RoutingKey}' could not be handled by {observer}.", ex);
                }
            }
            // Runs after all observers, including ones that threw, so mailing does not depend on
            // them.
            SendMails(message);
        }

        private void SendMails(INotification message)
        {
            var options = ConfigurationManager?.Settings?.NotificationOptions;
            // Recipients with a blank address are dropped before matching; missing options, no
            // match or no EmailSender means no mail is sent.
            var recipients = options?.MailNotificationRecipients?
                .Where(r => !string.IsNullOrWhiteSpace(r.Email) && Matches(message.RoutingKey, r.MatchPattern, r.IncludePatterns, r.ExcludePatterns))
                .ToList();
            if (recipients == null || recipients.Count == 0 || EmailSender == null)
                return;
            // A notification without its own mail gets a general-template mail from Header and
            // Body, in the notification's culture or else the global default culture.
            var mail = message.MailGenerationContext ?? new SendEmail
            {
                Culture = message.Culture ?? ConfigurationManager.Settings.GlobalOptions?.DefaultCulture,
                TemplateName = MailTemplateNames.GeneralTemplate,
                DataContext = new GeneralMailContext { Subject = message.Header, Body = message.Body },
                DataContextType = typeof(GeneralMailContext),
            };
            foreach (var recipient in recipients)
            {
                try
                {
                    // The same mail object is readdressed to each recipient in turn and marked
                    // Internal; a data context that is not an IMailContext goes out unchanged.
                    if (mail.DataContext is IMailContext mailContext)
                    {
                        mailContext.MailTo = recipient.Email;
                        mailContext.Internal = true;
                    }
                    EmailSender.SendAsync(mail);
                }
                catch (Exception ex)
                {
                    s_log.Warn($"Notification '{message.RoutingKey}' could not be mailed to {recipient.Email}.", ex);
                }
            }
        }

        /// <summary>The pattern or one of the include patterns matches, and no exclude pattern.</summary>
        private static bool Matches(string key, string pattern, string[] includePatterns, string[] excludePatterns)
        {
            // A null key is matched as empty text.
            key = key ?? "";
            // Blank patterns are ignored, so with no non-blank match or include pattern nothing
            // matches. Example: key "order.failed" with pattern "^order\." and exclude "failed$"
            // gives false, because the exclude pattern also matches.
            var patterns = new[] { pattern }.Concat(includePatterns ?? new string[0]).Where(p => !string.IsNullOrWhiteSpace(p));
            return patterns.Any(p => Regex.IsMatch(key, p))
                   && !(excludePatterns ?? new string[0]).Any(p => !string.IsNullOrWhiteSpace(p) && Regex.IsMatch(key, p));
        }

        public void Dispose()
        {
            IObserver<INotification>[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
                _observers.Clear();
            }
            // The list is already empty when OnCompleted runs, and the calls happen outside the
            // lock.
            foreach (var observer in observers)
                observer.OnCompleted();
        }

        private sealed class ProcessorObserver : IObserver<INotification>
        {
            private readonly INotificationProcessor _processor;
            private readonly Func<string, bool> _accepts;

            public ProcessorObserver(INotificationProcessor processor, Func<string, bool> accepts)
            {
                _processor = processor;
                _accepts = accepts;
            }

            public void OnNext(INotification value)
            {
                if (_accepts(value.RoutingKey))
                    _processor.HandleNotification(value);
            }

            public void OnError(Exception error) { }
            public void OnCompleted() { }
            public override string ToString() => _processor.GetType().Name;
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action _unsubscribe;
            public Unsubscriber(Action unsubscribe) { _unsubscribe = unsubscribe; }
            /// <summary>
            /// Clearing the action makes a second Dispose do nothing.
            /// </summary>
            public void Dispose() { _unsubscribe?.Invoke(); _unsubscribe = null; }
        }
    }
}
