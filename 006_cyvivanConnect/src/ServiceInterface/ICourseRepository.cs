/*
 * Declares the course repository: loading and refreshing CourseDetails and course status, course
 * searches, and edits to organized and lectured courses. It also covers course dates and venues,
 * planning state, lecturer assignments and cooperation courses. Apart from the
 * ConfigurationManager property, PostProcessCourseDetails and GetDiffCourseIds, each member takes
 * either an IOrmLiteDbContext or an ICourseDetailsQueryContext. Several loading methods carry an
 * explainStatus flag.
 */
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Configuration;
using cyvivan.Connect.ServiceModel;
using System;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ICourseRepository
    {
        IConfigurationManager ConfigurationManager { get; }
        /// <summary>
        /// Generic over the order-detail and attendant types. TOrderDetail must derive from
        /// OrderDetailBase of itself and TAttendant, and TAttendant must be an Attendant. This
        /// overload takes a sequence of order details, and explainStatus is required.
        /// </summary>
        void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, IEnumerable<TOrderDetail> orderDetails, bool explainStatus)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant;
        /// <summary>
        /// Overload for a whole order; here explainStatus defaults to false.
        /// </summary>
        void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, OrderBase<TOrderDetail, TAttendant> order, bool explainStatus = false)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant;
        string GetRandomCourseId(IOrmLiteDbContext dbContext);
        string GetCourseId(IOrmLiteDbContext dbContext, string semester, string courseNumber);
        List<Category> GetCategories(IOrmLiteDbContext dbContext);
        List<CourseDetails> GetCourseCandidates(IOrmLiteDbContext dbContext, SearchCourses req);
        /// <summary>
        /// By default explainStatus and onlyCoreData are false and additionalQueries is null. When
        /// additionalQueries is given, it is an action that receives an ICourseDetailsQueryContext.
        /// </summary>
        List<CourseDetails> GetCourseDetails(IOrmLiteDbContext dbContext, IEnumerable<string> localCourseIdList, bool explainStatus = false, Action<ICourseDetailsQueryContext> additionalQueries = null, bool onlyCoreData = false);
        List<CourseStatus> GetCourseStatus(IOrmLiteDbContext dbContext, IEnumerable<string> localCourseIds, bool explainStatus);
        List<CourseOnlineAccessData> GetOnlineAccessInfos(IOrmLiteDbContext dbContext, List<CourseRegistrationContainer> courseRegistrationContainers);
        string GetCourseStafferEMailByCourseId(IOrmLiteDbContext dbContext, GlobalId courseId);
        /// <summary>
        /// Takes no database context. The two ICustomCourseProcessor arguments are ScriptHelper
        /// types, and customOptions defaults to null.
        /// </summary>
        void PostProcessCourseDetails(CourseDetails course, bool explainStatus, ScriptHelper.ICustomCourseProcessor customPreProcessor, ScriptHelper.ICustomCourseProcessor customPostProcessor, ICourseStatusProcessingOptions customOptions = null);
        /// <summary>
        /// additionalQueries is a params array whose actions receive both a database context and an
        /// ICourseDetailsQueryContext. This differs from GetCourseDetails, which takes a single
        /// action with only the query context.
        /// </summary>
        void RefreshCourseDetailsBeforeMail(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> courses, bool explainStatus, params Action<IOrmLiteDbContext, ICourseDetailsQueryContext>[] additionalQueries);
        /// <summary>
        /// statusByCourseId maps a course id string to its CourseStatus, and explainStatus defaults
        /// to false.
        /// </summary>
        void RefreshCourseDetailsOnCacheHit(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> hits, Dictionary<string, CourseStatus> statusByCourseId, bool explainStatus = false);
        /// <summary>
        /// Overload that takes an already built ICourseDetailsQueryContext and returns the courses
        /// keyed by string rather than as a list.
        /// </summary>
        Dictionary<string, CourseDetails> GetCourseDetails(ICourseDetailsQueryContext ctx, Action<ICourseDetailsQueryContext> additionalQueries = null);
        int GetDiffCourseIds(CourseExportContext ctx);
        CourseDetails CreateCourseRequest(IOrmLiteDbContext dbContext, CourseRequest courseRequest);
        List<Qualification> GetQualifications(IOrmLiteDbContext dbContext, List<GlobalId> qualificationIds);
        List<CourseDetails> ExecConditionalQuery(IOrmLiteDbContext dbContext, ConditionalCourseLookup query);
        List<string> GetOrganizedCourseIds(IOrmLiteDbContext dbContext, GetOrganizedCourses request);
        /// <summary>
        /// CreateOrganizedCourse and UpdateOrganizedCourse both return a GlobalId, whereas
        /// DeleteOrganizedCourse returns nothing.
        /// </summary>
        GlobalId CreateOrganizedCourse(IOrmLiteDbContext dbContext, CreateOrganizedCourse request);
        GlobalId UpdateOrganizedCourse(IOrmLiteDbContext dbContext, UpdateOrganizedCourse request);
        void DeleteOrganizedCourse(IOrmLiteDbContext dbContext, DeleteOrganizedCourse request);
        /// <summary>
        /// Returns a CoursePlanningMailResult, the same type that
        /// IDocumentExchangeRepository.SaveApproval returns.
        /// </summary>
        CoursePlanningMailResult UpdateLecturedCourse(IOrmLiteDbContext dbContext, UpdateLecturedCourse request);
        List<IDictionary<string, object>> GetCourseDateDetails(IOrmLiteDbContext dbContext, GetCourseDateDetails request);
        List<IDictionary<string, object>> GetCourseVenueDetails(IOrmLiteDbContext dbContext, List<GlobalId> list);
        List<CourseVenueContainer> GetCourseVenues(IOrmLiteDbContext dbContext, GetCourseVenues request);
        List<CourseDate> GetCourseDatesByIds(IOrmLiteDbContext dbContext, List<int> courseDateIds);
        void UpdateCourseDetails(IOrmLiteDbContext dbContext, UpdateCourseDetails request);
        CoursePlanningState GetCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId);
        void UpdateCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId, CoursePlanningState planningState);
        /// <summary>
        /// dateId defaults to 0. The result is keyed by int, with a dictionary of named values for
        /// each key.
        /// </summary>
        IDictionary<int, IDictionary<string, object>> GetCourseDateData(IOrmLiteDbContext dbContext, GlobalId courseId, int dateId = 0);
        /// <summary>
        /// Takes a date id and a dictionary of named values, and returns an int.
        /// </summary>
        int SaveCourseDateData(IOrmLiteDbContext dbContext, int dateId, IDictionary<string, object> dateData);
        List<AttachmentTemplate> GetCourseMailFiles(IOrmLiteDbContext dbContext, List<GlobalId> courseIds);
        void PersistBillableDateChanges(IOrmLiteDbContext dbContext, BillableCourse billableCourse);
        List<LecturerAssignment> GetLecturerAssignments(IOrmLiteDbContext dbContext, List<string> lecAssignIds);
        /// <summary>
        /// CreateCooperationCourse returns a GlobalId, while GetCooperationParticipation and
        /// PublishCooperationCourse each return a CooperationParticipant for one course id.
        /// </summary>
        GlobalId CreateCooperationCourse(IOrmLiteDbContext dbContext, ImportCooperationCourse request);
        CooperationParticipant GetCooperationParticipation(IOrmLiteDbContext dbContext, GlobalId courseId);
        CooperationParticipant PublishCooperationCourse(IOrmLiteDbContext dbContext, GlobalId courseId);
        void MarkCooperationCoursesForUpdate(IOrmLiteDbContext dbContext, List<GlobalId> courseIds);
        List<GlobalId> GetUpdateableCooperationCourses(IOrmLiteDbContext dbContext);
        void UpdateCooperationCourses(IOrmLiteDbContext dbContext, List<CourseDetails> courses);
        void ValidateConversionCouponCourse(IOrmLiteDbContext dbContext);
    }
}
