/*
 * Declares mail building: merging a template string with a data context, creating an EmailMessage
 * from a named template and a culture, and creating attachments.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMailCreator
    {
        /// <summary>
        /// By default isHtml is false, resolveLocal is true and extraValues is null.
        /// </summary>
        string MergeString(string template, object dataContext, bool isHtml = false, bool resolveLocal = true, Dictionary<string, object> extraValues = null);
        /// <summary>
        /// skipAttachments defaults to false.
        /// </summary>
        EmailMessage CreateEmailMessages(IOrmLiteDbContext dbContext, string culture, string templateName, IMailContext dataContext, bool skipAttachments = false);
        IEnumerable<AttachmentTemplate> CreateAttachment(IOrmLiteDbContext dbContext, string culture, AttachmentTemplate attachmentTemplate, IMailContext dataContext);
    }
}
