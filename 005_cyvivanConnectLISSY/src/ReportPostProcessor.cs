/*
 * Provides the LISSY report post-processing hooks, none of which touch the database.
 * Lecturer-contract post-processing does nothing, and invoice creation reports success for any
 * registration.
 */
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class ReportPostProcessor : IReportPostProcessor
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ReportPostProcessor));
        private readonly ISqlTranslator _sqlTranslator;
        
        private static readonly string[] s_idNameCandidates = new[] { "KOSTEN2ANMELD_ID", "ERTRAG2ANMELD_ID", "ID", "E2A_ID", "K2A_ID" };

        public ReportPostProcessor(ISqlTranslator sqlTranslator)
        {
            // The translator is only kept here; neither method uses it.
            _sqlTranslator = sqlTranslator;
        }

        public void PostProcessLecturerContract(IOrmLiteDbContext dbContext, ServiceModel.InternalReport report, ReportData data, GlobalId courseId, GlobalId userAccountId)
        {
        }

        /// <summary>
        /// Returns true for every registrationId without writing an invoice.
        /// </summary>
        public bool CreateInvoice(IOrmLiteDbContext dbContext, int registrationId)
        {
            return true;
        }
    }
}
