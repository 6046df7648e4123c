/*
 * Declares a ServiceStack plugin that loads an Institution from a database context and
 * post-processes Settings with one.
 */
using ServiceStack;
using ServiceStack.Host;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ICourseDbPlugin : IPlugin
    {
        Institution LoadInstitution(IOrmLiteDbContext db);
        void PostProcessSettings(IOrmLiteDbContext db, Settings settings);
    }
}
