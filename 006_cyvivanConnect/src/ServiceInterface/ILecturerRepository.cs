/*
 * Declares lecturer account reading and saving, agreements, notifications, lectured and billable
 * courses, course applications, lecturer searches and billing. These come on top of the inherited
 * internal login operations. Each method takes the caller's database context.
 */
using ServiceStack;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ILecturerRepository : IInternalLoginRepository
    {
        /// <summary>
        /// requiredLogin defaults to null, so callers may omit it.
        /// </summary>
        LecturerAccount GetLecturerAccountById(IOrmLiteDbContext DbContext, GlobalId lecturerId, string requiredLogin = null);
        /// <summary>
        /// SetLecturerAccount and SetPerson both accept optional SetAccountOptions, defaulting to
        /// null, and both return a LecturerAccount.
        /// </summary>
        LecturerAccount SetLecturerAccount(IOrmLiteDbContext DbContext, LecturerAccount lecturerAccount, SetAccountOptions options = null);
        LecturerAccount SetPerson(IOrmLiteDbContext dbContext, LecturerAccount account, Lecturer person, SetAccountOptions options = null);
        void SaveAgreements(IOrmLiteDbContext dbContext, LecturerAccount lecturer);
        List<IDictionary<string, object>> GetLecturerNotifications(IOrmLiteDbContext dbContext, GlobalId lecturerId);
        AgreementsContainer GetAgreements(IOrmLiteDbContext dbContext, LecturerAccount lecturerAccount);
        /// <summary>
        /// courseConstraintTemplate and filter both default to null.
        /// </summary>
        List<CourseDetails> GetLecturedCourses(IOrmLiteDbContext dbContext, GlobalId lecturerId, string courseConstraintTemplate = null, GetLecturedCourses filter = null);
        List<BillableCourseDate> GetBillableCourseDates(IOrmLiteDbContext dbContext, GlobalId userAccountId, string courseId);
        /// <summary>
        /// courseId is nullable, so callers may pass null, while withCourseDetails is required.
        /// </summary>
        List<BillableCourse> GetBillableCourses(IOrmLiteDbContext dbContext, GlobalId lecturerId, GlobalId? courseId, bool withCourseDetails);
        Lecturer ApplyToCourse(IOrmLiteDbContext DbContext, CourseDetails course, GlobalId lecturerId);
        List<Lecturer> SearchByQualificationIds(IOrmLiteDbContext dbContext, List<GlobalId> localQualificationIds);
        List<Lecturer> GetCourseLecturers(IOrmLiteDbContext dbContext, List<CourseAttendeesContainer> courseAttendeesContainers);
        List<Lecturer> GetCourseLecturersByIds(IOrmLiteDbContext dbContext, List<GlobalId> lecturerIds);
        /// <summary>
        /// executeBilling defaults to false, so a call that omits it passes false and still gets a
        /// BillingResult back.
        /// </summary>
        BillingResult PerformBilling(IOrmLiteDbContext dbContext, BillableCourse dataContext, bool executeBilling = false);
    }
}
