/*
 * Declares how report data is gathered: from the database by mail context, by filters, or for a
 * lecturer and course, or from a mail context alone. It also prepares report variables by report
 * name.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IReportDataProvider
    {
        ReportData GetDataFromDb(IOrmLiteDbContext dbContext, InternalReport report, IMailContext ctx);
        /// <summary>
        /// The extra where clause, role and user account id are optional. The role defaults to
        /// UserAccountRole.None.
        /// </summary>
        ReportData GetDataFromDb(IOrmLiteDbContext dbContext, InternalReport report, IEnumerable<ReportFilter> filters, string additionalWhereClauseExpr = null, UserAccountRole role = UserAccountRole.None, string userAccountId = null);
        ReportData GetDataForLecturerFromDb(IOrmLiteDbContext dbContext, InternalReport report, string courseId, GlobalId userAccountId);
        ReportData GetDataFromMailContext(InternalReport report, IMailContext ctx);
        void PrepareReportVariables(ReportData reportData, string reportName);
    }
}
