/*
 * Declares storage for named HTML report templates: reading content for a culture, listing
 * reports, setting content and deleting a report.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHtmlReportTemplateRepository
    {
        /// <summary>
        /// culture defaults to "de-DE" when omitted.
        /// </summary>
        string GetHtmlContent(string templateName, string culture = "de-DE");
        List<MailReport> GetAllReports();
        void SetHtmlContent(string name, string content);
        void DeleteReport(string name);
    }
}
