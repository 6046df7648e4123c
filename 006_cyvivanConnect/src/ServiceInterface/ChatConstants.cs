/*
 * Groups chat string constants into two nested static classes, one for message types and one for
 * topic types, so callers share one spelling instead of repeating literals. Every member is const,
 * so its value is copied into each compiled user. Changing a value therefore needs those users
 * rebuilt, and any stored record that used the old text no longer matches.
 */
namespace cyvivan.Connect.ServiceInterface;

public static class ChatConstants
{
	/// <summary>
	/// Each message type value is lower snake_case text that differs from its member name, so
	/// turning a member name into text does not yield the stored key.
	/// </summary>
	public static class MessageType
	{
		public const string CoursePlanningAcceptedOffer = "course_planning_accepted_offer";
		public const string CoursePlanningRejectedOffer = "course_planning_rejected_offer";
		public const string CourseDateCanceled = "course_date_canceled";
		public const string CourseNotifyByMail = "course_notify_by_mail";
		public const string CourseDateDataChanged = "course_date_data_changed";
		public const string CourseDocumentUploaded = "course_document_uploaded";
		public const string CourseDocumentDeleted = "course_document_deleted";
		public const string LecturerAccountChanged = "lecturer_account_changed";
		public const string LecturerAccountChangeRequested = "lecturer_account_change_requested";
		public const string LecturerProfileImageDeleted = "lecturer_profile_image_deleted";
		public const string LecturerProfileImageChanged = "lecturer_profile_image_changed";
		public const string LecturerProfileImageChangeRequested = "lecturer_profile_image_change_requested";
		public const string LecturerAccountAccessRequested = "lecturer_account_access_requested";
		public const string StaffAccountAccessRequested = "staff_account_access_requested";
		public const string StaffAttendeeCreated = "staff_attendee_created";
		public const string StaffCourseUpdated = "staff_course_updated";
		public const string StaffCourseLecturerAssigned = "staff_course_lecturer_assigned";
		public const string StaffPlanningStateChanged = "staff_planning_state_changed";
		public const string ContractDownloaded = "contract_downloaded";
		public const string ContractConfirmed = "contract_confirmed";
		public const string ContractRejected = "contract_rejected";
		public const string AttendancesRecorded = "attendances_recorded";
	}

	/// <summary>
	/// Unlike the message types, each topic type value equals its own member name, such as
	/// CoursePlanning for CoursePlanning.
	/// </summary>
	public static class TopicType
	{
		public const string GeneralDiscussion = "GeneralDiscussion";
		public const string CoursePlanning = "CoursePlanning";
		public const string InternalDiscussion = "InternalDiscussion";
		public const string InternalStaffDiscussion = "InternalStaffDiscussion";
		public const string InternalTownSquare = "InternalTownSquare";
		public const string Wiedervorlage = "Wiedervorlage";
	}
}
