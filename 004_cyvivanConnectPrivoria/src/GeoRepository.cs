/*
 * Provides a concrete geo repository whose behaviour comes entirely from GeoRepositoryBase.
 */
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;
using ServiceStack;
using ServiceStack.Auth;
using cyvivan.Connect.ServiceInterface.Configuration;

namespace cyvivan.Connect.Privoria
{
    public class GeoRepository : GeoRepositoryBase
    {
        public GeoRepository()
            : base() { }

    }
}
