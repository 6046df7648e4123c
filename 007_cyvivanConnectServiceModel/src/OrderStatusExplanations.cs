/*
 * String keys that explain a course or order status outcome, one per case such as an expired
 * deadline or being sold out without a waiting list. Each value repeats its identifier exactly;
 * since const values are copied into calling assemblies at compile time, changing one also
 * requires rebuilding those callers.
 */
namespace cyvivan.Connect.ServiceModel;

public static class OrderStatusExplanations
{
    public const string Bookable = "Bookable";
    public const string NoParticipantsAllowed = "NoParticipantsAllowed";
    public const string SoldOutNoWaitingList = "SoldOutNoWaitingList";
    public const string RegistrationNotBegun = "RegistrationNotBegun";
    public const string RegistrationDeadlineExpired = "RegistrationDeadlineExpired";
    public const string DisabledAfter1stDate = "DisabledAfter1stDate";
    public const string DisabledAfterNthCourseDate = "DisabledAfterNthCourseDate";
    public const string CourseCompleted = "CourseCompleted";
    public const string CourseCancelled = "CourseCancelled";
    public const string NotBookableOnline = "NotBookableOnline";
    public const string CourseHidden = "CourseHidden";
    public const string CourseAlreadyStarted = "CourseAlreadyStarted";
    public const string NotWaitingListForStartedCourses = "NotWaitingListForStartedCourses";
    public const string SubmodulesNotAvailable = "SubmodulesNotAvailable";
}
