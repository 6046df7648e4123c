/*
 * Declares storage of report templates selected by role and culture, with culture defaulting to
 * "de-DE". It covers listing, fetching by id, saving and deleting templates, and exporting,
 * importing or deleting report files.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IReportRepository
    {
        IEnumerable<InternalReport> All(IOrmLiteDbContext dbContext, UserAccountRole role, string culture = "de-DE");
        InternalReport GetTemplateById(IOrmLiteDbContext dbContext, UserAccountRole role, string id);
        void SetReportTemplate(IOrmLiteDbContext dbContext, InternalReport template);
        void DeleteReportTemplate(IOrmLiteDbContext dbContext, string reportId);
        List<string> PrepareExport(IOrmLiteDbContext dbContext, string reportId);
        /// <summary>
        /// The file content arrives as a base64 string.
        /// </summary>
        void ImportReportFile(IOrmLiteDbContext dbContext, string reportId, string fileName, string base64Content, string culture = "de-DE");
        void DeleteReportFile(IOrmLiteDbContext dbContext, string fileName);
    }
}
