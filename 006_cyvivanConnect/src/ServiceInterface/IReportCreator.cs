/*
 * Renders a report from its data, either to an output path in a chosen output type or through a
 * combined create-and-print call.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IReportCreator
    {
        void CreateReport(InternalReport report, ReportData data, ReportOutputType outputType, string outputPath);
        void CreateAndPrintReport(InternalReport report, ReportData data);
    }
}
