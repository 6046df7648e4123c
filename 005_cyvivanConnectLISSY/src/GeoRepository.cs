/*
 * Adds no members of its own; all behavior comes from GeoRepositoryBase.
 */
using weltanex.SqlTranslator;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public class GeoRepository : GeoRepositoryBase
    {
    }
}
