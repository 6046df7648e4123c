using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class AttendanceRepository
    {
        /// <summary>
        /// Writes the attendance of one course date into ANW, one row per registration (ABELEGID) and date (AKTID):
        /// the reason's code, else A (present), E (excused) or U (absent). A locked date and entries without a state
        /// are left as they are.
        /// </summary>
        public override void SaveCourseAttendance(IOrmLiteDbContext DbContext, CourseDateAttendances attendance)
        {
            if (attendance.Readonly)
                return;

            var existing = DbContext.Connection.Select<ANW>(a => a.AKTID == attendance.CourseDateId)
                .GroupBy(a => a.ABELEGID).ToDictionary(g => g.Key, g => g.First());

            foreach (var detail in attendance.AttendanceDetails)
            {
                var code = detail.Value.Reason?.Code ?? ToStatusCode(detail.Value);
                if (code == null)
                    continue;

                if (!existing.TryGetValue(detail.Key, out var anw))
                    anw = new ANW { ABELEGID = detail.Key, AKTID = attendance.CourseDateId };

                anw.ASTATUS = code;
                if (anw.ID > 0)
                    DbContext.Connection.Update(anw);
                else
                    DbContext.Connection.Insert(anw);
            }
        }

        private static string ToStatusCode(Attendance attendance)
        {
            switch (attendance.AttendanceType)
            {
                case AttendanceType.Present:
                    return "A";
                case AttendanceType.AbsentExcused:
                    return "E";
                case AttendanceType.Absent:
                    return "U";
                case AttendanceType.None:
                    return null;
                default:
                    return attendance.Present ? "A" : null;
            }
        }
    }
}
