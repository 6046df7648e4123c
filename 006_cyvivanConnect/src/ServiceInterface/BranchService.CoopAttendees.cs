/*
 * Saves the registration level of each cooperation participant's registrations, creating a row the
 * first time a course and registration pair appears.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BranchService
    {
        /// <summary>
        /// Records the exported local registrations of cooperation courses (table ITEM_V2G_ATTS), or
        /// updates their registration level when they are recorded already.
        /// </summary>
        private void UpdateCoopAttendees(IOrmLiteDbContext dbContext, List<CooperationParticipant> participants)
        {
            foreach (var participant in participants)
            {
                var courseId = participant.CourseId.LocalId;
                // A participant without a Registrations list is treated as having none.
                foreach (var registration in participant.Registrations ?? new List<CooperationRegistration>())
                {
                    var registrationId = registration.RegistrationId.ToInt();
                    // The course id and registration id identify a row. The person id is set only
                    // when the row is created, and Save then inserts or updates that row.
                    var attendee = dbContext.Connection.Select<CooperationCourseAttendee>(x => x.CourseId == courseId && x.RegistrationId == registrationId).FirstOrDefault()
                                   ?? new CooperationCourseAttendee { CourseId = courseId, RegistrationId = registrationId, PersonId = registration.PersonId.ToInt() };
                    attendee.RegistrationLevel = registration.RegistrationLevel;
                    dbContext.Connection.Save(attendee);
                }
            }
        }
    }
}
