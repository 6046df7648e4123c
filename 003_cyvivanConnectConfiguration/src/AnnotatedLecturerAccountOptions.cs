/*
 * Overrides each lecturer account option of LecturerAccountOptions only to attach a Description
 * attribute, keeping the base property types, and gives the object a localized label through
 * ToString. ConfigAppHost creates it as the default LecturerAccountOptions with only
 * DocumentsBasePath set. Every other property keeps its type's default until a stored value
 * replaces it.
 */
using ServiceStack.DataAnnotations;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration
{
	[Description("Dozenten-spezifische Einstellungen")]
	public class AnnotatedLecturerAccountOptions : LecturerAccountOptions
	{
		[Description("Privoria: Auf welches Feld soll der Info-Text der Dozenten gemapped werden: PROFIL oder INFO?")]
		public override PrivoriaDozVitaMapping PrivoriaVitaMapping { get; set; }

		[Description("Lissy: Auf welches Feld soll der Info-Text der Dozenten gemapped werden: Notiz(Plain)?")]
		public override LissyDozVitaMapping LissyDozVitaMapping { get; set; }

		[Description("Wie sollen die öffentlichen Daten eines Dozenten gespeichert werden? (moderiert oder direkt)")]
		public override SaveMode PublicDataSaveMode { get; set; }

		[Description("Sollen die Dozenten-Zugänge über normale LISSY-Benutzer abgebildet werden (, um die Rückwärtskompatibilität zum alten Dozentenzugang zu erhöhen)?")]
		public override bool UseLissyLogins { get; set; }

		[Description("Basis Pfad für Dozenten Dokumente.")]
		public override string DocumentsBasePath { get; set; }

		[Description("BillingMode.")]
		public override BillingMode BillingMode { get; set; }

		[Description("CanAccessAttendeeContactInformations.")]
		public override bool CanAccessAttendeeContactInformations { get; set; }

		/// <summary>
		/// The three attendance codes are plain strings. Their descriptions state that a code, when
		/// set, is used first.
		/// </summary>
		[Description("Anwesenheitskennzeichen für \"Anwesend\". Wird primär verwendet, wenn gesetzt.")]
		public override string AttendancePresentCode { get; set; }

		[Description("Anwesenheitskennzeichen für \"Unentschuldigt\". Wird primär verwendet, wenn gesetzt.")]
		public override string AttendanceAbsentCode { get; set; }

		[Description("Anwesenheitskennzeichen für \"Entschuldigt\". Wird primär verwendet, wenn gesetzt.")]
		public override string AttendanceAbsentExcusedCode { get; set; }

		/// <summary>
		/// Returns the localized label, in the same way as AnnotatedAuditOptions.
		/// </summary>
		public override string ToString()
		{
			return Localization_Settings.LecturerAccountOptionsLabel;
		}
	}
}
