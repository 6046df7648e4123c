using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Reads the attendance sheet as the base does; saving is LISSY's own (AttendanceRepository.2.cs).
    /// </summary>
    public partial class AttendanceRepository : AttendanceRepositoryBase
    {

    }
}
