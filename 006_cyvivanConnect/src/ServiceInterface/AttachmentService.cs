using System;
using System.IO;
using System.Text;
using ServiceStack;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Attachments uploaded before an order is placed: kept as {Id}.pdf in the temporary folder "Attachments", where
    /// UserAccountRepository.PersistAttachment takes them into the documents of the person when the order is booked.
    /// </summary>
    public class AttachmentService : IAttachmentService
    {
        private static DirectoryInfo TempDir => Directory.CreateDirectory(Path.Combine(PathHelper.CyvivanConnect_TempDir, "Attachments"));

        /// <summary>
        /// Stores the file under a new id (unless the attachment has one); with ocr the text of its pages is read into
        /// OcrText.
        /// </summary>
        public AttachmentInfo AddTempAttachment(string data64, AttachmentInfo attachment, bool ocr)
        {
            attachment.ThrowIfNull(nameof(attachment));
            if (string.IsNullOrWhiteSpace(attachment.Id))
                attachment.Id = Guid.NewGuid().ToString("N");

            var path = Path.Combine(TempDir.FullName, attachment.Id + ".pdf");
            File.WriteAllBytes(path, Convert.FromBase64String(data64));
            attachment.FullPath = path;

            if (ocr)
            {
                var pdf = new QuickPdfLibrary1311();
                var text = new StringBuilder();
                if (pdf.LoadFromFile(path) == 1)
                {
                    for (var page = 1; page <= pdf.PageCount(); page++)
                        text.AppendLine(pdf.ExtractFilePageText(path, "", page, 0));
                }
                attachment.OcrText = text.ToString().Trim();
            }

            attachment.ValidationStatus = ValidationStatus.Valid;
            return attachment;
        }

        public void DeleteTempAttachmentsById(string attachmentId)
        {
            foreach (var file in TempDir.GetFiles(Path.GetFileName(attachmentId) + ".*"))
                file.Delete();
        }
    }
}
