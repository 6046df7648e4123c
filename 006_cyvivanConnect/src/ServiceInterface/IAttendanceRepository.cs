/*
 * Declares reading a course's attendances by GlobalId and saving attendances, each through a
 * passed IOrmLiteDbContext.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public interface IAttendanceRepository
{
	public GetCourseAttendancesResponse GetCourseAttendances(IOrmLiteDbContext DbContext, GlobalId courseId);
	public void SaveCourseAttendance(IOrmLiteDbContext DbContext, CourseDateAttendances attendance);
}
