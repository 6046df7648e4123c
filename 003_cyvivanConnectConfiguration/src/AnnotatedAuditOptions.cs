/*
 * Adds a Description attribute to each audit option of AuditOptions by overriding the property
 * without changing its behaviour. It also makes ToString return a localized label instead of the
 * type name. ConfigAppHost uses this type as the default for the AuditOptions group, with
 * AuditPersistanceMode set to None.
 */
using ServiceStack.DataAnnotations;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration
{
    [Description("Audit Einstellungen")]
	public class AnnotatedAuditOptions : AuditOptions
	{
		[Description("Modus zur Speicherung der Audit Protokolle.")]
		public override AuditPersistanceMode AuditPersistanceMode { get; set; }

		[Description("Änderungen am Lecturer Account.")]
		public override bool LecturerAccountActions { get; set; }

		[Description("Änderungen am Vertrag (Annahme/Zurückweisung).")]
		public override bool LecturerContractActions { get; set; }

		[Description("Kursabsage, Anwesenheitserfassung ...")]
		public override bool LecturerCourseActions { get; set; }

		[Description("Aktionen zur Kursplanung.")]
		public override bool LecturerPlanningActions { get; set; }

		[Description("Anfrage Dozenten Login.")]
		public override bool LecturerLoginRequested { get; set; }

		[Description("Änderungen eines Mitarbeiters an einem Kurs.")]
		public override bool StaffCourseActions { get; set; }

		[Description("Änderungen an Teilnehmern.")]
		public override bool StaffAttendeeActions { get; set; }

		[Description("Anfrage Mitarbeiter Login.")]
		public override bool StaffLoginRequested { get; set; }

		/// <summary>
		/// Returns the localized settings label, so anything that prints this object shows that
		/// text rather than the class name.
		/// </summary>
		public override string ToString()
		{
			return Localization_Settings.AuditOptionsLabel;
		}
	}
}
