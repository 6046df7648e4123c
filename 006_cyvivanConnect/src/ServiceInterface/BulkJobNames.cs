/*
 * Holds the bulk job names as compile-time string constants, several of them German texts; each
 * value is itself the key, so editing one changes what every user compares against.
 */
namespace cyvivan.Connect.ServiceInterface;

public static class BulkJobNames
{
	public const string Reminder = "Reminder";
	public const string ReminderOnline = "Erinnerung Online Kurse";
	public const string OnlineAccessLastMinute = "Zugangsdaten Online-Kurse (Last-Minute)";
	public const string FeedbackAnalysis = "Feedback(Auswertung)";
	public const string FeedbackRequest = "Feedback(Anfrage)";
	public const string LecturerContractReleased = "Vertrag Portal";
	public const string PushCourseLecturer = "PushByCourseLecturer";
	public const string PushByCourseDate = "PushByCourseDate";
	public const string RegisterToSubsequentCourse = "Wiederanmeldung(RegisterToSubsequentCourse)";
}
