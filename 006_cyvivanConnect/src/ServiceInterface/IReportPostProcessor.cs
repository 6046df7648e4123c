/*
 * Declares preparing and post-processing a lecturer contract report for a course and user account,
 * and creating an invoice for a registration id with a bool result.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IReportPostProcessor
    {
        void PrepareLecturerContract(IOrmLiteDbContext dbContext, InternalReport report, ReportData data, GlobalId courseId, GlobalId userAccountId);
        void PostProcessLecturerContract(IOrmLiteDbContext dbContext, InternalReport report, ReportData data, GlobalId courseId, GlobalId userAccountId);
        bool CreateInvoice(IOrmLiteDbContext dbContext, int registrationId);
    }
}
