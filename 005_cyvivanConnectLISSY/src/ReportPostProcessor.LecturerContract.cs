using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class ReportPostProcessor
    {
        /// <summary>
        /// LISSY keeps no contract numbers for lecturer contracts (its contracts are VERTRAG rows the
        /// report reads), so nothing is to be assigned before the report is created; like
        /// PostProcessLecturerContract this leaves the data as it is.
        /// </summary>
        public void PrepareLecturerContract(IOrmLiteDbContext dbContext, InternalReport report, ReportData data, GlobalId courseId, GlobalId userAccountId)
        {
        }
    }
}
