/*
 * Declares a factory for IOrmLiteDbContext instances; forceNew defaults to false when callers omit
 * it.
 */
using System.Data.SqlClient;
using ServiceStack.Data;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IDbContextFactory
    {
        IOrmLiteDbContext CreateDbContext(bool forceNew = false);
    }
}
