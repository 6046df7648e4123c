using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class LecturerRepository
    {
        private const string LECTURER_ACCOUNT_CHANGED_TEMPLATE = "lecturer_account_changed.tmpl";

        /// <summary>
        /// True when a change of the lecturer's profile was sent for approval (the mail
        /// lecturer_account_changed.tmpl, ITEM_JOBS_MAIL with the address as data context) and the
        /// address has not been edited since.
        /// </summary>
        private bool HasPendingProfileChanges(IOrmLiteDbContext dbContext, GlobalId lecturerId)
        {
            return dbContext.Connection.Scalar<int>(
                "select count(*) from ITEM_JOBS_MAIL m inner join ADRESSEN a on a.ADRESSEN_ID = m.DataContextId " +
                "where m.TemplateName = @template and m.DataContextId = @id " +
                "and (m.ProcessedAt is null or a.MODIFIEDDATE is null or m.ProcessedAt > a.MODIFIEDDATE)",
                new { template = LECTURER_ACCOUNT_CHANGED_TEMPLATE, id = lecturerId.LocalId.ToInt() }) > 0;
        }

        /// <summary>
        /// The lecturer's assignments (DOZENT2KURS, status Zugeordnet), of one course when given,
        /// with their billable dates (template Lecturers/BillableDates) and, when asked, the course.
        /// </summary>
        public List<BillableCourse> GetBillableCourses(IOrmLiteDbContext dbContext, GlobalId lecturerId, GlobalId? courseId, bool withCourseDetails)
        {
            var adr = dbContext.GetAdressById(lecturerId.LocalId.ToInt());
            var dozentId = adr?.DOZENT_ID.GetValueOrDefault(0) ?? 0;
            if (dozentId <= 0)
                throw new UserAccountNotFoundException("UserAccount not found!");

            var kursId = courseId?.LocalId.ToInt() ?? 0;
            var assignments = dbContext.Connection.Select<DOZENT2KURS>(x => x.DOZENT_ID == dozentId && x.STATUS == "Zugeordnet")
                .Where(x => kursId <= 0 || x.KURS_ID == kursId)
                .ToList();

            return assignments.Select(d2k => new BillableCourse
            {
                CourseId = State.GlobalizeCourseId(d2k.KURS_ID.ToString()),
                LecturerId = lecturerId,
                LecturerAssignmentId = d2k.Id,
                LecturerAssignment = CourseRepository.GetLecturerAssignments(dbContext, new List<string> { d2k.Id.ToString() })?.FirstOrDefault(),
                BillableDates = GetBillableCourseDates(dbContext, lecturerId, d2k.KURS_ID.ToString()) ?? new List<BillableCourseDate>(),
                Course = withCourseDetails ? CourseRepository.GetCourseDetails(dbContext, d2k.KURS_ID.ToString()) : null,
            }).ToList();
        }

        /// <summary>
        /// Works out the lecturer's fees of the assignment (KOSTEN2ANMELD) against the billed
        /// units; with executeBilling the date changes are written to the course and the fees'
        /// calculation bases recomputed first.
        /// </summary>
        public BillingResult PerformBilling(IOrmLiteDbContext dbContext, BillableCourse dataContext, bool executeBilling = false)
        {
            var kursId = dataContext.CourseId.LocalId.ToInt();
            if (executeBilling)
            {
                CourseRepository.PersistBillableDateChanges(dbContext, dataContext);
                LecturerFeesManager?.UpdateCalculationBasis(dbContext, kursId);
            }

            var fees = (LecturerFeesManager ?? new LecturerFeesManager()).GetActualLecturerFees(dbContext, kursId)
                .Where(x => x.Kosten2Anmeld.DOZENT2KURS_ID == dataContext.LecturerAssignmentId && !x.Kosten2Anmeld.IsCancelled())
                .ToList();
            var units = dataContext.BillableDates.Safe().Sum(x => x.LessonUnits.GetValueOrDefault());
            var feeTotal = (double)fees.Sum(x => x.Kosten2Anmeld.ComputeTotal());
            return new BillingResult
            {
                FeeTotal = feeTotal,
                TotalUnitCount = units,
                FeePerUnitCount = units > 0 ? feeTotal / units : 0,
                TotalFees = feeTotal,
            };
        }

        /// <summary>The lecturers assigned to the courses of the containers.</summary>
        public List<Lecturer> GetCourseLecturers(IOrmLiteDbContext dbContext, List<CourseAttendeesContainer> courseAttendeesContainers)
        {
            return GetCourseLecturersByIds(dbContext, courseAttendeesContainers.Safe().SelectMany(x => x.LecturerIds.Safe()).ToList());
        }

        public List<Lecturer> GetCourseLecturersByIds(IOrmLiteDbContext dbContext, List<GlobalId> lecturerIds)
        {
            return lecturerIds.Safe()
                .GroupBy(x => x.LocalId)
                .Select(x => GetPersonById(dbContext, x.First()))
                .ToList();
        }

        /// <summary>The lecturers holding one of the qualifications (categories assigned to the lecturer record, KAT2OBJ).</summary>
        public List<Lecturer> SearchByQualificationIds(IOrmLiteDbContext dbContext, List<GlobalId> localQualificationIds)
        {
            var katIds = localQualificationIds.Safe().Select(x => x.LocalId.ToInt()).Where(x => x > 0).Distinct().ToList();
            if (katIds.Count == 0)
                return new List<Lecturer>();
            var dozentIds = dbContext.Connection.Select<KAT2OBJ>(x => katIds.Contains(x.KAT_ID.Value))
                .Where(x => x.SID.HasValue).Select(x => x.SID.Value).Distinct().ToList();
            if (dozentIds.Count == 0)
                return new List<Lecturer>();
            return dbContext.Connection.Select<ADRESSEN>(x => dozentIds.Contains(x.DOZENT_ID.Value))
                .Select(x => GetPersonById(dbContext, State.GlobalizeLecturerId(x.Id)))
                .ToList();
        }
    }
}
