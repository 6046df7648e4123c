using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>Test data, clean-up and version of the LISSY database.</summary>
    public class MaintenanceRepository : IMaintenanceRepository
    {
        public void ResetTestData(IOrmLiteDbContext dbContext)
        {
            dbContext.ResetLissyTestData();
        }

        /// <summary>
        /// Removes web logins (WEB_LOGINS) whose address is gone and clears the data of expired
        /// confirmations (double opt-in) in ITEM_CONFIRMATIONS.
        /// </summary>
        public CleanUpDatabaseResponse CleanUpDatabase(IOrmLiteDbContext dbContext)
        {
            return new CleanUpDatabaseResponse
            {
                RemovedLogins = dbContext.Connection.ExecuteNonQuery("delete from [WEB_LOGINS] where not exists" +
                    " (select * from [ADRESSEN] a where a.[ADRESSEN_ID] = [WEB_LOGINS].[SID])"),
                RemovedDoiEntries = dbContext.Connection.ExecuteNonQuery("update [ITEM_CONFIRMATIONS]" +
                    " set [DATA_CONTEXT]=null where [EXPIRES_AT] < getdate() and [DATA_CONTEXT] is not null"),
            };
        }

        /// <summary>The newest version of the VERSION table (0.0 when it has none).</summary>
        public string GetDbVersion(IOrmLiteDbContext dbContext, bool checkMinVersion = false)
        {
            return dbContext.GetLissyDbVersion().ToString();
        }
    }
}
