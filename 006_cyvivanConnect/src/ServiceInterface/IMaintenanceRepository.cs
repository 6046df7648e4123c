/*
 * Declares maintenance operations on a database context: resetting test data, cleaning up the
 * database and reading the database version.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMaintenanceRepository
    {
        void ResetTestData(IOrmLiteDbContext dbContext);

        CleanUpDatabaseResponse CleanUpDatabase(IOrmLiteDbContext dbContext);

        /// <summary>
        /// checkMinVersion defaults to false.
        /// </summary>
        string GetDbVersion(IOrmLiteDbContext dbContext, bool checkMinVersion = false);
    }
}
