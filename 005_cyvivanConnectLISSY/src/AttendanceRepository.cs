using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Adds nothing to the base repository; all attendance behaviour is inherited.
    /// </summary>
    public class AttendanceRepository : AttendanceRepositoryBase
    {

    }
}
