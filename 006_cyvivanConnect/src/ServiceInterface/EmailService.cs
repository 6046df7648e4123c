/*
 * Handles three request types for outgoing mail: sending a stored SendEmail, marking it as
 * received, and putting it back in the queue. Sending sets the thread culture from the request and
 * builds the message from a data context loaded for that request. It then tries the mail sender;
 * on failure it either rethrows so the send can be retried, or publishes the message to an
 * "emails" queue. A post-processing step chosen by template name follows. The request row records
 * the outcome in Success and in a Status of at most 128 characters, and is saved in a finally
 * block on every path.
 */
using System;
using System.Threading;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// None of the collaborator properties is checked for null here.
    /// </summary>
    public class EmailService : ServiceBase
    {
        public IMailCreator MailCreator { get; set; }
        public IMailSender MailSender { get; set; }
        public IMailPostProcessor MailPostProcessor { get; set; }
        public IDataContextRepository DataContextRepository { get; set; }
        public IExportMessageFactory ExportMessageFactory { get; set; }

        public void Any(SendEmail request)
        {
            try
            {
                // ProcessedAt is set before validation, so a request rejected just below is still
                // saved with a timestamp by the finally block.
                request.ProcessedAt = DateTime.Now;

                // Either throw lands in the outer generic catch, which sets Success to false and
                // rethrows.
                if (string.IsNullOrWhiteSpace(request.TemplateName)) throw new ArgumentException("TemplateName must not be null or empty.", nameof(SendEmail.TemplateName));
                if (string.IsNullOrWhiteSpace(request.Culture)) throw new ArgumentException("Culture must not be null or empty.", nameof(SendEmail.Culture));

                // Both cultures are set so culture-dependent formatting and lookups, including the
                // Mail texts below, follow the requested culture.
                Thread.CurrentThread.CurrentCulture = request.Culture.ToCultureInfo();
                Thread.CurrentThread.CurrentUICulture = request.Culture.ToCultureInfo();

                var context = DataContextRepository.Get(DbContext, request);
                var message = MailCreator.CreateEmailMessages(DbContext, request.Culture, request.TemplateName, context, false);
                message.UseBulkSender = request.UseBulkSender;
                // A flag in the context's Settings takes precedence; only when Settings is null
                // (or yields null) does the global notification option decide.
                var archiveMail = context.Settings?.ShouldArchiveMail ?? ConfigurationManager.Settings.NotificationOptions.ShouldArchiveMails;

                try
                {
                    MailSender.Send(message, archiveMail);
                    request.Success = true;
                    request.Status = ("Mail sent to " + message.To).Truncate(128);
                }
                catch (SaveMailException e)
                {
                    log.Warn($"Could not save mails: {e?.Message}", e);
                    request.Success = true;
                    archiveMail = false;
                    request.Status = ("WARN: Mail was sent to " + message.To + ", but could not be saved.").Truncate(128);

                    // Internal requests only log this; other requests also raise a notification.
                    if (!request.Internal)
                    {
                        var title = string.Format(Mail.CouldNotSaveMailHeader, message.Subject, message.To);
                        var body = string.Format(Mail.CouldNotSaveMailBody, Environment.NewLine, message.To, message.Subject, e.Message, e?.InnerException?.Message ?? String.Empty);

                        NotificationManager.Notify("error.mail.save", title, body);
                    }
                }
                catch (Exception e)
                {
                    if (!request.Internal)
                    {
                        // Only an explicit false rethrows. Example: IsLastAttempt = false is
                        // rethrown, the outer catch saves Success = false, and the caller can
                        // retry. Null or true falls through to the queue relay.
                        if (request.IsLastAttempt.HasValue && !request.IsLastAttempt.Value)
                        {
                            throw;
                        }

                        log.Debug("Could not send notification via smtp. Exhausted all attempts. Try to send mail over mq relay.");

                        var title = string.Format(Mail.CouldNotSendMailHeader, message.Subject, message.To);
                        var body = string.Format(Mail.CouldNotSendMailBody, Environment.NewLine, message.To, message.Subject, e.Message,
                                        e.InnerException != null ? e.InnerException.Message : "");
                        try
                        {
                            using (var producer = this.ExportMessageFactory.CreateProducer())
                            {
                                // Attachments are dropped before publishing, so a relayed mail
                                // never carries them.
                                message.Attachments = null;
                                producer.Publish(string.Empty, "emails", message, false);
                            }

                            // The request counts as successful once the relay accepted the
                            // message, even though SMTP failed.
                            request.Success = true;
                            request.Status = "Mail sent to {0} via mq relay.".Fmt(message.To).Truncate(128);

                            body += Environment.NewLine + Environment.NewLine + "Achtung: Die Mail konnte nicht über Ihren SMTP-Server versandt werden und wurde zum Mailversand an die cyvivan.Connect-API übergeben. Diese Verfahrensweise sollte nur in Ausnahmefällen eingesetzt werden. Bitte überprüfen Sie Ihren SMTP-Mailserver.";
                        }
                        catch (Exception)
                        {
                            body += Environment.NewLine + Environment.NewLine + "Achtung: Die Mail konnte nicht über Ihren SMTP-Server versandt werden. Die Mail muss manuell verschickt werden.";
                        }

                        NotificationManager.Notify("error.mail", title, body);
                    }
                    else
                    {
                        log.Debug("Could not send internal notification via smtp and exhausted all retrials. Trying to send mail over mq relay.");
                        using (var producer = this.ExportMessageFactory.CreateProducer())
                        {
                            message.Attachments = null;
                            producer.Publish(string.Empty, "emails", message, false);
                            request.Success = true;
                            request.Status = ("Mail sent to " + message.To + " via mq relay.").Truncate(128);
                        }
                        log.WarnFormat("Could not send internal notification via smtp. Fallback to mq relay successful.");
                    }
                }

                // Runs after every send outcome that did not throw. Errors here are only logged
                // and notified; they do not change Success or Status.
                try
                {
                    // Branches are tested in order and the first match wins. Booking templates
                    // also need a BookingConfirmationMailContext with a non-null Order. Success is
                    // passed along so the processor knows whether sending failed.
                    if (request.TemplateName.IsIn(new[]
                    {
                        "booking_confirmation.tmpl",
                        "booking_upgrade_wl_confirmation.tmpl",
                        "reservation_request.tmpl",
                        "reservation_confirmation.tmpl",
                        "epayment_reminder.tmpl",
                        "epayment_last_reminder.tmpl",
                        "epayment_confirmation.tmpl"
                    }) && context is BookingConfirmationMailContext bookingConfirmationMailContext && bookingConfirmationMailContext.Order != null)
                    {
                        MailPostProcessor.ProcessConfirmation(DbContext, message, bookingConfirmationMailContext, request.Success, archiveMail, request.TemplateName);
                    }
                    else if (request.TemplateName == "newsletter_doi_confirmation.tmpl" && context is NewsletterDOIMailContext newsletterDoiMailContext)
                    {
                        MailPostProcessor.ProcessDoiConfirmation(DbContext, message, newsletterDoiMailContext, archiveMail);
                    }
                    else if (request.TemplateName == "request_lecturer_login.tmpl" && context is ResetLecturerPasswordMailContext resetLecturerPasswordMailContext)
                    {
                        MailPostProcessor.ProcessResetLecturerPasswordMail(DbContext, message, resetLecturerPasswordMailContext, archiveMail);
                    }
                    else if (request.TemplateName == "lecturer_billing_request.tmpl" && ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.OnRequestOnly && context is BillingRequestMailContext billingRequestMailContext)
                    {
                        MailPostProcessor.ProcessBillingConfirmation(DbContext, message, billingRequestMailContext, archiveMail);
                    }
                    else if (request.TemplateName == "lecturer_billing_response.tmpl" && ConfigurationManager.Settings.LecturerAccountOptions.BillingMode != BillingMode.OnRequestOnly && context is BillingRequestMailContext lecturerBillingResponse)
                    {
                        // This return leaves Any entirely, skipping the later branches; the
                        // finally block still saves the request.
                        if (!lecturerBillingResponse.BillingExecuted) return;

                        MailPostProcessor.ProcessBillingConfirmation(DbContext, message, lecturerBillingResponse, archiveMail);
                    }
                    else if (context is DynamicMailContext generalMailResponse && request.Success && !generalMailResponse.NoPostProcessing)
                    {
                        MailPostProcessor.ProcessBulkMail(DbContext, message, generalMailResponse, archiveMail);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Could post-process mail: " + e?.Message, e);

                    var title = string.Format(Mail.CouldNotPostProcessMailHeader, message.Subject, message.To);
                    var body = string.Format(Mail.CouldNotPostProcessMailBody, Environment.NewLine, message.To, message.Subject, e.Message, e?.InnerException?.Message ?? String.Empty);

                    NotificationManager.Notify("error.mail.post-process", title, body);
                }
            }
            catch (MailNoLongerRequiredException e)
            {
                log.Warn(e.Message);

                request.Success = true;
                request.Status = e.Message.Truncate(128);
            }
            catch (Exception e)
            {
                var error = "Could not process mail: " + e.Message;
                log.Error(error, e);

                request.Success = false;
                request.Status = error.Truncate(128);
                throw;
            }
            finally
            {
                // This runs on every path, including rethrows, so the outcome is always persisted.
                // LastMailSent is updated even when sending failed.
                DbContext.Connection.Save(request);
                State.LastMailSent = DateTime.Now;
            }
        }

        [RequireDbFilter]
        public ReceivedMailResponse Any(ReceivedMail request)
        {
            // Without an id, the update below would have nothing to match.
            if (request.MessageId == null) throw new ArgumentException("Message Id is missing.");

            // Only a row whose ReceivedAt is still null is updated, so the first receipt wins and
            // repeated calls change nothing. An unknown id updates no row and raises no error.
            DbContext.Connection.UpdateOnly(new SendEmail { ReceivedAt = DateTime.Now }, p => new { p.ReceivedAt }, p => p.Id == request.MessageId && p.ReceivedAt == null);

            return new ReceivedMailResponse();
        }

        [RequireDbFilter]
        public ResendMailResponse Any(ResendMail request)
        {
            if (request.MessageId == null) throw new ArgumentException("Message Id is missing.");

            // Resets every queue item whose content is this SendEmail to unfetched,
            // unacknowledged, due now and with zero attempts, so it is picked up again. If nothing
            // matches, nothing changes and an empty response is still returned.
            DbContext.Connection.UpdateOnly(new SqlMessageQueueItem { Acked = false, Fetched = false, DueDate = DateTime.Now, Attempts = 0 }, p => new { p.Acked, p.Fetched, p.DueDate, p.Attempts }, p => p.ContentId == request.MessageId && p.ContentType == typeof(SendEmail));

            return new ResendMailResponse();
        }
    }
}
