using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class AttendanceRepository
    {
        /// <summary>
        /// Stores the attendance of each registration (SID, the key of AttendanceDetails) at the course date (TID) in
        /// OBJ2TERMIN: ANW_STATUS (one character) A present, E excused or U absent, ANW_TEXT (60) the reason.
        /// </summary>
        public override void SaveCourseAttendance(IOrmLiteDbContext DbContext, CourseDateAttendances attendance)
        {
            if (attendance?.AttendanceDetails == null)
                return;

            using (var tx = DbContext.BeginTransaction(DbTransactionScope.Medium))
            {
                foreach (var pair in attendance.AttendanceDetails)
                {
                    var entry = pair.Value;
                    var status = entry.AttendanceType == AttendanceType.Present || (entry.AttendanceType == AttendanceType.Default && entry.Present) ? "A"
                        : entry.AttendanceType == AttendanceType.AbsentExcused ? "E" : "U";
                    var text = (entry.Reason?.Name ?? entry.Reason?.Code).Truncate(60);
                    var args = new { sid = pair.Key, tid = attendance.CourseDateId, status, text };
                    if (DbContext.Connection.ExecuteNonQuery("update OBJ2TERMIN set ANW_STATUS = @status, ANW_TEXT = @text where SID = @sid and TID = @tid", args) == 0)
                    {
                        DbContext.Connection.Insert(new OBJ2TERMIN { SID = pair.Key, TID = attendance.CourseDateId, INTERNAL = 0, ROWID = Guid.NewGuid(), ANW_STATUS = status, ANW_TEXT = text });
                    }
                }
                tx.Commit();
            }
        }
    }
}
