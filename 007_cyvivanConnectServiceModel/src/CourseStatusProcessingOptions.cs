namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Options for calculation of available seats and course status
	/// </summary>
	/// <remarks>Please always consider setting a default. To ensure binary compatability all options should nullable.</remarks>
	public class CourseStatusProcessingOptions : ICourseStatusProcessingOptions
	{
		/// <summary>
		/// Every option is nullable, so null means "not set" and the caller's default applies. A
		/// new non-nullable member would break the compatibility rule in the class remarks.
		/// </summary>
		public bool? DisableWaitingList { get; set; }
		public bool? DisableWaitingListForStartedCourses { get; set; }
		public bool? WaitingListDoesNotBlockFreeSeats { get; set; }
		public bool? WaitingListOverBookingPeriodExpiredError { get; set; }
		public bool? IgnoreRegistrationDeadlines { get; set; }
		public bool? LockStartedCourses { get; set; }
		public int? DefaultFewSeatsLeftThreshold { get; set; }
		public BookableEnum? DefaultStateAfterRegistrationDeadline { get; set; }
		public BookableEnum? DefaultBookingState { get; set; }
	}
}
