/*
 * Reads the VERSION_BEZ text of the newest VERSION row, newest by VERSION_DATUM and then
 * VERSION_ID, and parses it into a System.Version.
 */
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class GeneralDbExtensions
    {
        public static System.Version GetLissyDbVersion(this IOrmLiteDbContext dbContext)
        {
            string sqlVersion = dbContext.Connection.Single<string>("select [VERSION_BEZ] from [VERSION] order by [VERSION_DATUM] desc, [VERSION_ID] desc");
            System.Version version;
            // Blank or unparsable text yields new Version(), which is 0.0.
            if (!string.IsNullOrWhiteSpace(sqlVersion) && System.Version.TryParse(sqlVersion, out version))
            {
                return version;
            }
            return new System.Version();
        }
    }
}
