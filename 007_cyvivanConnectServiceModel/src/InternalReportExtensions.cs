using System;
using System.Linq;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The output format of a report and the extension of its file.
    /// </summary>
    public class ReportExportFormat
    {
        public ReportOutputType Format { get; set; }
        public string Extension { get; set; }
    }

    /// <summary>
    /// What a report's tags (ReportConstants) say about its function and post-processing.
    /// </summary>
    public static class InternalReportExtensions
    {
        public static bool HasTag(this InternalReport report, string tag)
        {
            return report?.Tags != null && report.Tags.Any(x => tag.Equals(x?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The group a report's documents are filed under: the name after the group tag's prefix, else the fallback group.
        /// </summary>
        public static string GetReportGroupKey(this InternalReport report)
        {
            var tag = report?.Tags?.Select(x => x?.Trim()).FirstOrDefault(x => x != null && x.StartsWith(ReportConstants.TAG_GROUP_BASE, StringComparison.OrdinalIgnoreCase));
            return string.IsNullOrEmpty(tag) || tag.Length == ReportConstants.TAG_GROUP_BASE.Length ? ReportConstants.TAG_GROUP_FALLBACK : tag.Substring(ReportConstants.TAG_GROUP_BASE.Length);
        }

        public static bool IsContract(this InternalReport report) => report.HasTag(ReportConstants.TAG_FUNCTION_CONTRACT);

        public static bool IsInvoice(this InternalReport report) => report.HasTag(ReportConstants.TAG_FUNCTION_INVOICE);

        public static bool RequiresApproval(this InternalReport report) => report.HasTag(ReportConstants.TAG_POSTPROCESS_REQUIRES_APPROVAL);

        public static bool RequiresArchival(this InternalReport report) => report.HasTag(ReportConstants.TAG_POSTPROCESS_REQUIRES_ARCHIVAL);

        public static bool RequiresContractNumber(this InternalReport report) => report.HasTag(ReportConstants.TAG_POSTPROCESS_REQUIRES_CONRACT_NUMBER);

        /// <summary>
        /// A contract is made for one course, and so is a report with a course (lesson) filter.
        /// </summary>
        public static bool CourseIdRequired(this InternalReport report)
        {
            return report.IsContract() || report.TryFindMatchingFilterByType(ReportFilterDataType.LessonId) != null;
        }

        /// <summary>
        /// A format tag of the report (e.g. excel_force) wins over the requested format.
        /// </summary>
        public static ReportExportFormat EvalExportTargetFormat(this InternalReport report, ReportOutputType requested)
        {
            var format = report.HasTag(ReportConstants.TAG_FORMAT_PDF_FORCE) ? ReportOutputType.Pdf
                : report.HasTag(ReportConstants.TAG_FORMAT_EXCEL_FORCE) ? ReportOutputType.Excel
                : report.HasTag(ReportConstants.TAG_FORMAT_WORD_FORCE) ? ReportOutputType.Word
                : report.HasTag(ReportConstants.TAG_FORMAT_CSV_FORCE) ? ReportOutputType.Csv
                : requested;

            switch (format)
            {
                case ReportOutputType.Excel:
                    return new ReportExportFormat { Format = format, Extension = "xlsx" };
                case ReportOutputType.Word:
                    return new ReportExportFormat { Format = format, Extension = "docx" };
                case ReportOutputType.Csv:
                    return new ReportExportFormat { Format = format, Extension = "csv" };
                default:
                    return new ReportExportFormat { Format = ReportOutputType.Pdf, Extension = "pdf" };
            }
        }
    }
}
