using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Processes a scanned document that the <see cref="QrCodeWatcher" /> queued (a row of ITEM_QRCODES): reads the
    /// QR code of its first page, parses it as QrCodeOptions describe it and hands it to the plug-in's
    /// IQrCodeProcessor; the outcome goes back on the row. A document without a readable code goes to the error
    /// folder; one whose processing failed to the retry folder while the queue retries it, else to the error folder.
    /// </summary>
    public class QrCodeService : ServiceBase
    {
        public IQrCodeProcessor QrCodeProcessor { get; set; }

        [RequireDbFilter]
        public void Any(ProcessQrCode request)
        {
            var options = ConfigurationManager.Settings.QrCodeOptions;
            var path = Path.Combine(request.FolderPath, request.FileName);
            try
            {
                request.ProcessedAt = DateTime.Now;
                var qrCode = ImageHelper.ExtractQrCode(new PdfHelper.ImageDto { ImagePath = path, SourcePath = path });
                if (!qrCode.Success)
                    throw new QrCodeNotRecognizedException($"Im Dokument {request.FileName} wurde kein QR-Code erkannt.");
                request.Content = qrCode.Content;

                var parsedQrCode = Parse(qrCode.Content, path, options);
                QrCodeProcessor.Process(DbContext, parsedQrCode);
                request.Success = true;
                request.Status = ("Verarbeitet: " + parsedQrCode.TargetPath).Truncate(255);
            }
            catch (Exception e)
            {
                log.Error($"QR code document {path} could not be processed.", e);
                request.Success = false;
                request.Status = e.Message.Truncate(255);

                // Only an explicit false on IsLastAttempt lets the queue try again.
                var retry = !(e is QrCodeNotRecognizedException) && request.IsLastAttempt == false;
                if (File.Exists(path))
                {
                    request.FolderPath = retry ? options.RetryDir : options.ErrorDir;
                    File.Move(path, Path.Combine(request.FolderPath, request.FileName));
                }
                if (retry)
                    throw;
            }
            finally
            {
                DbContext.Connection.Save(request);
            }
        }

        /// <summary>
        /// A code that SepaMandateOnetimeIdent, SepaMandateRecurrIdent or PrivacyPolicyConsentIdent (regular
        /// expressions) match is processed as such, the rest of it as follows. A SEPA mandate's code holds the
        /// SepaMandateFields in their order, separated by '#'; any other code is "Sid-OleMappingId-Description", as the
        /// settings editor shows it (e.g. "123456-2-TestQrCode": an OLE entry of SID 123456 in the folder of the OLE
        /// mapping 2), where only the SID is required.
        /// </summary>
        internal static ParsedQRCode Parse(string content, string sourceDocument, QrCodeOptions options)
        {
            var parsed = new ParsedQRCode { SourceDocument = sourceDocument };
            var code = content.Trim();
            if (Matches(ref code, options.SepaMandateOnetimeIdent))
                parsed.ProcessingStrategy = QrCodeProcessingStrategy.SepaMandateOnetime;
            else if (Matches(ref code, options.SepaMandateRecurrIdent))
                parsed.ProcessingStrategy = QrCodeProcessingStrategy.SepaMandateRecurrring;
            else if (Matches(ref code, options.PrivacyPolicyConsentIdent))
                parsed.ProcessingStrategy = QrCodeProcessingStrategy.PrivacyPolicyConsent;

            code = code.Trim('#', ' ');
            if (parsed.ProcessingStrategy == QrCodeProcessingStrategy.SepaMandateOnetime || parsed.ProcessingStrategy == QrCodeProcessingStrategy.SepaMandateRecurrring)
            {
                var values = code.Split('#');
                var fields = options.SepaMandateFields.Safe().ToList();
                for (var i = 0; i < values.Length && i < fields.Count; i++)
                    parsed.Fields[fields[i].Name] = values[i];
                int.TryParse(values[0], out var sid);
                parsed.Sid = sid;
            }
            else
            {
                var parts = code.Split(new[] { '-' }, 3);
                if (!int.TryParse(parts[0], out var sid))
                    throw new QrCodeNotRecognizedException($"Der QR-Code '{content}' hat nicht das erwartete Format.");
                parsed.Sid = sid;
                parsed.TargetFolderId = parts.ElementAtOrDefault(1);
                parsed.Description = parts.ElementAtOrDefault(2);
            }
            return parsed;
        }

        /// <summary>Whether the pattern matches the code; the match is taken out of the code.</summary>
        private static bool Matches(ref string code, string pattern)
        {
            if (string.IsNullOrEmpty(pattern) || !Regex.IsMatch(code, pattern))
                return false;
            code = Regex.Replace(code, pattern, string.Empty);
            return true;
        }
    }
}
