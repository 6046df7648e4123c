using System;
using System.IO;
using System.Linq;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Uploaded attachments wait in the temporary folder Temp\Attachments (named "{id}_{file
    /// name}") until an order takes them; the maintenance clean-up removes them after a day.
    /// </summary>
    public class AttachmentService : IAttachmentService
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(AttachmentService));

        public static string TempDir => PathHelper.GetSubFolder(PathHelper.CyvivanConnect_TempDir, "Attachments");

        /// <summary>
        /// Saves the file and returns its description with a new id and the path. No OCR engine
        /// is at hand, so an OCR request leaves OcrText empty.
        /// </summary>
        public AttachmentInfo AddTempAttachment(string data64, AttachmentInfo attachment, bool ocr)
        {
            attachment = attachment ?? new AttachmentInfo();
            attachment.Id = Guid.NewGuid().ToString("N");
            attachment.FullPath = Path.Combine(TempDir, attachment.Id + "_" + PathHelper.ClearFileName(Path.GetFileName(attachment.FileName ?? string.Empty), "_"));
            File.WriteAllBytes(attachment.FullPath, Convert.FromBase64String(data64));
            if (ocr)
                s_log.Debug($"OCR requested for attachment {attachment.Id}; none available.");
            return attachment;
        }

        public void DeleteTempAttachmentsById(string attachmentId)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                return;
            foreach (var file in new DirectoryInfo(TempDir).GetFiles(attachmentId + "_*").ToList())
                file.Delete();
        }
    }
}
