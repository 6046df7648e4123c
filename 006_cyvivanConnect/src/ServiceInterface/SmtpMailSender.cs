/*
 * Delivers an EmailMessage over SMTP and can archive a copy. Send first applies the test redirect,
 * picks the bulk or the normal SMTP settings and always builds a MIME message. It then skips
 * delivery, sends that MIME message with MailKit, or rebuilds the mail for System.Net.Mail from
 * the original message. The MIME message is also the archive copy, so an archived .eml shows the
 * redirected addresses even when delivery is mocked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using ServiceStack;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Sends mails over SMTP (SmtpConfig, or BulkSmtpConfig for bulk mails when it names a server)
    /// with MailKit or System.Net.Mail as NotificationOptions.SmtpClient says; a copy is archived
    /// as .eml in the mail archive folder. TestOptions: MockMailDelivery sends nothing,
    /// OverwriteMailTo sends everything to that address.
    /// </summary>
    public class SmtpMailSender : IMailSender
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(SmtpMailSender));

        private readonly IConfigurationManager _configManager;

        public SmtpMailSender(IConfigurationManager configManager)
        {
            _configManager = configManager;
        }

        public void Send(EmailMessage message, bool saveCopyToDisk)
        {
            var settings = _configManager.Settings;
            var overwriteMailTo = settings.TestOptions?.OverwriteMailTo;
            // The redirect replaces all recipients and clears Cc and Bcc on the caller's message
            // object, before the MIME copy is built.
            if (!string.IsNullOrWhiteSpace(overwriteMailTo))
            {
                message.To = overwriteMailTo;
                message.Cc = null;
                message.Bcc = null;
            }

            var smtpConfig = message.UseBulkSender && !string.IsNullOrWhiteSpace(settings.BulkSmtpConfig?.Server)
                ? settings.BulkSmtpConfig
                : settings.SmtpConfig;
            // Built even when System.Net.Mail sends or delivery is mocked, because the archive
            // writes this MIME form.
            var mime = CreateMimeMessage(message, smtpConfig?.SkipMessageId == true);

            if (settings.TestOptions?.MockMailDelivery == true)
            {
                s_log.Info($"Mail delivery mocked: '{message.Subject}' to {message.To}.");
            }
            else if (settings.NotificationOptions?.SmtpClient == StmpClientEnum.MailKit)
            {
                SendWithMailKit(mime, smtpConfig);
            }
            else
            {
                SendWithSystemNetMail(message, smtpConfig);
            }

            if (saveCopyToDisk)
                Archive(message, mime, settings.NotificationOptions);
        }

        private static void SendWithMailKit(MimeMessage mime, SmtpConfig config)
        {
            using (var client = new SmtpClient())
            {
                // A non-positive timeout keeps the client default, and a non-positive port falls
                // back to 25.
                if (config.Timeout > 0)
                    client.Timeout = config.Timeout;
                if (config.IgnoreCertificates)
                    client.ServerCertificateValidationCallback = (s, c, h, e) => true;

                // UseSSL selects SecureSocketOptions.Auto, which lets MailKit choose SSL or
                // STARTTLS from the port; otherwise the connection stays unencrypted.
                client.Connect(config.Server, config.Port > 0 ? config.Port : 25, config.UseSSL ? SecureSocketOptions.Auto : SecureSocketOptions.None);
                if (!string.IsNullOrEmpty(config.User))
                    client.Authenticate(config.User, config.Password);
                client.Send(mime);
                // Disconnect(true) ends the session with QUIT before the client is disposed.
                client.Disconnect(true);
            }
        }

        private static void SendWithSystemNetMail(EmailMessage message, SmtpConfig config)
        {
            using (var mail = new System.Net.Mail.MailMessage())
            using (var client = new System.Net.Mail.SmtpClient(config.Server, config.Port > 0 ? config.Port : 25))
            {
                // Addresses are split the same way as for the MIME message, so lists separated by
                // commas or semicolons work with both clients.
                mail.From = new System.Net.Mail.MailAddress(message.From);
                AddAddresses(message.To, mail.To.Add);
                AddAddresses(message.Cc, mail.CC.Add);
                AddAddresses(message.Bcc, mail.Bcc.Add);
                AddAddresses(message.ReplyTo, mail.ReplyToList.Add);
                mail.Subject = message.Subject;
                mail.Body = message.Body;
                mail.IsBodyHtml = message.IsHtml;
                mail.BodyEncoding = System.Text.Encoding.UTF8;
                mail.SubjectEncoding = System.Text.Encoding.UTF8;
                foreach (var attachment in message.Attachments.Safe())
                {
                    // Here the media type is guessed from the file path, while the MIME form
                    // guesses it from the display name.
                    var item = new System.Net.Mail.Attachment(attachment.Path, attachment.MediaType.WithDefault(MimeKit.MimeTypes.GetMimeType(attachment.Path)))
                    {
                        Name = attachment.FileNameTemplate.WithDefault(Path.GetFileName(attachment.Path))
                    };
                    // Inline attachments carry their content id so the HTML body can reference
                    // them with cid:.
                    if (attachment.Inline)
                    {
                        item.ContentDisposition.Inline = true;
                        item.ContentId = attachment.InlineContentId;
                    }
                    mail.Attachments.Add(item);
                }

                client.EnableSsl = config.UseSSL;
                if (config.Timeout > 0)
                    client.Timeout = config.Timeout;
                if (!string.IsNullOrEmpty(config.User))
                    client.Credentials = new NetworkCredential(config.User, config.Password);
                if (config.IgnoreCertificates)
                    ServicePointManager.ServerCertificateValidationCallback = (s, c, h, e) => true;
                client.Send(mail);
            }
        }

        private static void AddAddresses(string addresses, Action<string> add)
        {
            foreach (var address in SplitAddresses(addresses))
                add(address);
        }

        private static string[] SplitAddresses(string addresses)
        {
            return (addresses ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        private static MimeMessage CreateMimeMessage(EmailMessage message, bool skipMessageId)
        {
            var mime = new MimeMessage();
            // MailboxAddress.Parse throws on a malformed address, so one bad entry stops Send
            // before any delivery.
            mime.From.Add(MailboxAddress.Parse(message.From));
            mime.To.AddRange(SplitAddresses(message.To).Select(MailboxAddress.Parse));
            mime.Cc.AddRange(SplitAddresses(message.Cc).Select(MailboxAddress.Parse));
            mime.Bcc.AddRange(SplitAddresses(message.Bcc).Select(MailboxAddress.Parse));
            mime.ReplyTo.AddRange(SplitAddresses(message.ReplyTo).Select(MailboxAddress.Parse));
            mime.Subject = message.Subject ?? string.Empty;
            if (skipMessageId)
                mime.Headers.Remove(HeaderId.MessageId);

            var builder = new BodyBuilder();
            if (message.IsHtml)
                builder.HtmlBody = message.Body;
            else
                builder.TextBody = message.Body;

            foreach (var attachment in message.Attachments.Safe())
            {
                var name = attachment.FileNameTemplate.WithDefault(Path.GetFileName(attachment.Path));
                var contentType = ContentType.Parse(attachment.MediaType.WithDefault(MimeKit.MimeTypes.GetMimeType(name)));
                // Inline attachments become linked resources of the body and the others plain
                // attachments; each file is read fully into memory.
                var entity = attachment.Inline
                    ? builder.LinkedResources.Add(name, File.ReadAllBytes(attachment.Path), contentType)
                    : builder.Attachments.Add(name, File.ReadAllBytes(attachment.Path), contentType);
                if (attachment.Inline && !string.IsNullOrEmpty(attachment.InlineContentId))
                    entity.ContentId = attachment.InlineContentId;
            }
            mime.Body = builder.ToMessageBody();
            return mime;
        }

        /// <summary>
        /// Writes the mail as .eml into the mail archive folder (grouped by ArchivePathStrategy) and
        /// sets message.Filename to that file, which the post-processors file with the mail.
        /// </summary>
        private static void Archive(EmailMessage message, MimeMessage mime, NotificationOptions options)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(options?.MailArchiveDirectory))
                    throw new InvalidOperationException("No mail archive directory (NotificationOptions.MailArchiveDirectory) configured.");

                // Only the file-name part of a given Filename is kept; otherwise a name of the
                // form yyyyMMdd_HHmmss_fff followed by a 32-digit hex guid and .eml is used.
                var fileName = Path.GetFileName(message.Filename).WithDefault($"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.eml");
                // Splitting on invalid characters and rejoining with "_" replaces each one with an
                // underscore.
                fileName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));
                // Unlike PathHelper.CreateGroupedPath, type grouping uses a fixed "Mails" folder,
                // and any other strategy writes straight into the archive directory.
                var group = options.ArchivePathStrategy == PathStrategy.GroupByYear ? DateTime.Now.ToString("yyyy")
                    : options.ArchivePathStrategy == PathStrategy.GroupByMonth ? DateTime.Now.ToString("yyyy-MM")
                    : options.ArchivePathStrategy == PathStrategy.GroupByType ? "Mails"
                    : string.Empty;
                var path = Path.Combine(options.MailArchiveDirectory, group, fileName);
                // Creates the group folder and any missing parents before writing.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                mime.WriteTo(path);
                message.Filename = path;
            }
            catch (Exception ex)
            {
                // Every failure, a missing archive directory included, surfaces as
                // SaveMailException after the mail has already been delivered or mocked.
                throw new SaveMailException($"Could not save mail '{message.Subject}' to the mail archive: {ex.Message}", ex);
            }
        }
    }
}
