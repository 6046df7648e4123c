/*
 * Tag strings that classify reports by topic, group, function, post-processing step and forced
 * export format. Each family has a BASE prefix, and each tag in it is that prefix plus a suffix,
 * written out in full rather than built from the prefix, so changing a BASE leaves its tags
 * unchanged.
 */
namespace cyvivan.Connect.ServiceModel;

public static class ReportConstants
{
    // TOPIC
    public const string TAG_TOPIC_BASE = "cyvivan:report_topic:";
    /// <summary>
    /// For example, TAG_TOPIC_BASE followed by "course" gives exactly this value.
    /// </summary>
    public const string TAG_TOPIC_COURSE = "cyvivan:report_topic:course";
    public const string TAG_TOPIC_LECTURER = "cyvivan:report_topic:lecturer";
    public const string TAG_TOPIC_STAFF = "cyvivan:report_topic:staff";
    public const string TAG_TOPIC_ATTENDEE = "cyvivan:report_topic:attendee";
    public const string TAG_TOPIC_NONE = "cyvivan:report_topic:none";

    // GROUP
    public const string TAG_GROUP_BASE = "cyvivan:report_group:";
    /// <summary>
    /// The fallback group is a plain label without the cyvivan:report_ prefix that every other
    /// constant here carries.
    /// </summary>
    public const string TAG_GROUP_FALLBACK = "Verträge";

    // FUNCTION
    public const string TAG_FUNCTION_BASE = "cyvivan:report_function:";
    public const string TAG_FUNCTION_INVOICE = "cyvivan:report_function:invoice";
    public const string TAG_FUNCTION_CONTRACT = "cyvivan:report_function:contract";
    public const string TAG_FUNCTION_ATTENDANCE = "cyvivan:report_function:attendance";

    // POSTPROCESS
    public const string TAG_POSTPROCESS_BASE = "cyvivan:report_postprocess:";
    public const string TAG_POSTPROCESS_REQUIRES_APPROVAL = "cyvivan:report_postprocess:req_approval";
    public const string TAG_POSTPROCESS_REQUIRES_ARCHIVAL = "cyvivan:report_postprocess:req_archival";
    public const string TAG_POSTPROCESS_REQUIRES_CONRACT_NUMBER = "cyvivan:report_postprocess:req_contract_number";
    public const string TAG_POSTPROCESS_IGNORE_CONTRACT_PRINTDATE = "cyvivan:report_postprocess:ignore_contract_printdate";

    // FORMAT
    public const string TAG_FORMAT_BASE = "cyvivan:report_export_type:";
    /// <summary>
    /// The four format suffixes match the ReportOutputType members Pdf, Excel, Word and Csv.
    /// </summary>
    public const string TAG_FORMAT_PDF_FORCE = "cyvivan:report_export_type:pdf_force";
    public const string TAG_FORMAT_EXCEL_FORCE = "cyvivan:report_export_type:excel_force";
    public const string TAG_FORMAT_WORD_FORCE = "cyvivan:report_export_type:word_force";
    public const string TAG_FORMAT_CSV_FORCE = "cyvivan:report_export_type:csv_force";
}
