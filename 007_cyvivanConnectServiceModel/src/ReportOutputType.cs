/*
 * Report output formats numbered 0 to 3, with Pdf as the default value.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ReportOutputType
    {
        Pdf,
        Excel,
        Word,
        Csv
    }
}
