using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class ConfirmationRepository
    {
        /// <summary>
        /// One course's confirmation from its relevant dates (rows with KT and K) and the attendance rows of the query
        /// (ANW, K): the days of the dates, and the platform users (by ANW.KEY3) attending the course; users the
        /// platform did not return are left out.
        /// </summary>
        private static CourseConfirmation GenerateCourseConfirmation<TAttendance, TDate>(CourseExportContext exportCtx, IQueryable<TAttendance> relevantAnw,
            Dictionary<string, Person> userById, IGrouping<int, TDate> dates, IOrmLiteDbContext dbContext)
        {
            var courseDates = dates.Cast<dynamic>().ToList();
            var attendees = relevantAnw.AsEnumerable().Cast<dynamic>()
                .Where(x => (int)x.K.ID == dates.Key)
                .Select(x => (string)x.ANW.KEY3)
                .Where(id => id != null && userById.ContainsKey(id))
                .Distinct()
                .Select(id => userById[id])
                .ToList();

            return new CourseConfirmation
            {
                CourseId = dates.Key,
                Confirmed = courseDates.Any(x => (string)x.K.KONFIRMIERT == "J"),
                Dates = courseDates.Select(x => ((DateTime)x.KT.DATUM).Date).Distinct().OrderBy(x => x).ToList(),
                Attendees = attendees
            };
        }
    }
}
