/*
 * Loads a CONF2LOG row through the database function fnITEM_GetConf2Log and takes the first row;
 * the string overload converts logId to an int, treating null as 0.
 */
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class ConfigExtensions
    {
        public static CONF2LOG GetConf2Log(this IOrmLiteDbContext dbContext, int confId, int logId = 0)
            => dbContext.Connection.Single<CONF2LOG>("select top 1 * from dbo.fnITEM_GetConf2Log(@confId,@logId)", new { confId, logId });

        public static CONF2LOG GetConf2Log(this IOrmLiteDbContext dbContext, int confId, string logId = null)
        {
            return dbContext.GetConf2Log(confId, logId != null ? logId.ToInt() : 0);
        }
    }
}
