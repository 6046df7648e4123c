/*
 * Read-only options for processing course status: a few-seats threshold, waiting-list and deadline
 * switches, and default booking states. Every member is nullable, so an implementer can leave any
 * option unset instead of giving it a value.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface ICourseStatusProcessingOptions
    {
        int? DefaultFewSeatsLeftThreshold { get; }
        bool? DisableWaitingList { get; }
        bool? DisableWaitingListForStartedCourses { get; }
        bool? IgnoreRegistrationDeadlines { get; }
        bool? LockStartedCourses { get; }
        bool? WaitingListDoesNotBlockFreeSeats { get; }
        bool? WaitingListOverBookingPeriodExpiredError { get; }

        // Enums
        BookableEnum? DefaultBookingState { get; }
        BookableEnum? DefaultStateAfterRegistrationDeadline { get; }
    }
}
