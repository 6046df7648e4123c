using System;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// The attendance sheet of a course as the Privoria plug-in reads and writes it (AttendanceRepository.GetAttendances,
	/// UpdateAttendances): the course dates and, per attendee, one record per date.
	/// </summary>
	public class CourseAttendances
	{
		public CourseDate[] CourseDates { get; set; }
		public CourseAttendee[] Attendances { get; set; }
	}

	/// <summary>
	/// The attendance of one attendee (registration) on one course date; AttendanceStatus is the code (A, F, E, R, U, N or
	/// a reason code).
	/// </summary>
	public class CourseDateAttendance
	{
		public int CourseDateId { get; set; }
		public int InternalRegistrationId { get; set; }
		public int InternalCourseDateId { get; set; }
		public DateTime? AttendanceDate { get; set; }
		public bool AttendanceDateSpecified { get; set; }
		public string AttendanceStatus { get; set; }
		public string AttendanceStatusDescription { get; set; }
		public int? Hours { get; set; }
		public int? Minutes { get; set; }
		public int LateMinutes { get; set; }
		public string RequirementName { get; set; }
	}

	public class AttendanceConfirmation
	{
		public AttendanceConfirmationStatus ConfirmationStatus { get; set; }
	}

	public enum AttendanceConfirmationStatus
	{
		Open,
		Completed,
		Interrupted,
		Unknown
	}
}
