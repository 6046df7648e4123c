using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class BranchRepository
    {
        /// <summary>
        /// Assigns the lecturer to the course: a lecturer assignment (DOZ_KURS) with Privoria's defaults and the next
        /// running number of the course; an existing assignment is kept.
        /// </summary>
        public void AssignLecturerToCourse(IOrmLiteDbContext dbContext, GlobalId courseId, GlobalId lecturerId)
        {
            var courseNumber = courseId.LocalId;
            var lecturerNumber = lecturerId.ToInt();
            var assignments = dbContext.Connection.Select<DOZ_KURS>(d => d.KURS == courseNumber);
            if (assignments.Any(d => d.DOZENT == lecturerNumber))
                return;

            dbContext.Connection.Insert(new DOZ_KURS(true)
            {
                ID = dbContext.GetNextId<DOZ_KURS>(),
                KURS = courseNumber,
                DOZENT = lecturerNumber,
                LFDNR = (short)(assignments.Select(d => (int)d.LFDNR.GetValueOrDefault()).DefaultIfEmpty(0).Max() + 1),
                HAUPT = assignments.Count == 0 ? Constants.WAHR : Constants.FALSE,
            });
            dbContext.AddProtocol(courseNumber, "DOZ_KURS", "DOZENT", null, lecturerNumber.ToString(), "Zuordnung Kursleitung im itm:PORTAL");
        }

        /// <summary>
        /// Releases the contracts of the lecturer assignments (release date and user).
        /// </summary>
        public void ReleaseCourseLecturerContracts(IOrmLiteDbContext dbContext, List<int> lecturerAssignmentIds, GlobalId userId)
        {
            foreach (var id in lecturerAssignmentIds.Safe().Where(x => x > 0).Distinct())
            {
                dbContext.Connection.UpdateOnly(() => new DOZ_KURS
                {
                    Vertrag_Freigabe_Am = DateTime.Now,
                    Vertrag_Freigabe_Von = ConfigurationManager.Settings.TargetSystemOptions.UserId,
                }, d => d.ID == id);
                dbContext.AddProtocol(id, "DOZ_KURS", "Vertrag_Freigabe_Am", null, DateTime.Now.ToString("dd.MM.yyyy"), $"Freigabe durch {userId}", "Freigabe Vertrag im itm:PORTAL");
            }
        }

        /// <summary>
        /// When the registrations of partners were last imported into a cooperation course.
        /// </summary>
        public DateTime? GetLastCooperationImportDate(IOrmLiteDbContext dbContext)
        {
            return dbContext.Connection.Select<CooperationCourse>().Max(c => c.LastRegistrationImportAt);
        }

        /// <summary>
        /// The registrations of this institution in the cooperation courses of other vendors that the partner does not
        /// know yet (no ITEM_V2G_ATTS row with the same level), per course.
        /// </summary>
        public List<CooperationParticipant> GetExportCoopRegistrations(IOrmLiteDbContext dbContext)
        {
            var result = new List<CooperationParticipant>();
            foreach (var coopCourse in dbContext.Connection.Select<CooperationCourse>().Where(c => c.MasterVendorId.ToString() != State.VendorId))
            {
                var participant = CourseRepository.GetCooperationParticipation(dbContext, State.GlobalizeCourseId(coopCourse.CourseId));
                if (participant == null)
                    continue;

                var known = dbContext.Connection.Select<CooperationCourseAttendee>(a => a.CourseId == coopCourse.CourseId)
                    .ToDictionary(a => a.RegistrationId, a => a.RegistrationLevel);
                participant.Registrations = participant.Registrations.Safe()
                    .Where(r => !known.TryGetValue(r.RegistrationId.ToInt(), out var level) || level != r.RegistrationLevel)
                    .ToList();
                if (participant.Registrations.Count > 0)
                    result.Add(participant);
            }

            return result;
        }
    }
}
