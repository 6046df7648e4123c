using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Only DataMember properties are serialized. SendAccessDataAt, BulkMailName and
	/// BulkMailInternalIdColumn are IgnoreDataMember, so clients never receive or set them. Id
	/// stays empty for a new access and is only set when the access already exists.
	/// </summary>
	[DataContract]
	public class CourseOnlineAccessData : ICourseReference
	{
		/// <summary>
		/// CampId (aktueller Kurs) für den Zugang generiert wird
		/// </summary>
		[DataMember]
		public string CourseId { get; set; }

		/// <summary>
		/// Systeminterne eindeutige Id des Zugangs in der Datenbank, kann nur gesetzt werden wenn Zugang bereits existiert.
		/// </summary>
		[DataMember]
		public string Id { get; set; }

		/// <summary>
		/// (E)-Session/(P)-Präsenztermin
		/// </summary>
		[DataMember]
		public string Type { get; set; }

		/// <summary>
		/// Zugangsadresse (Link)
		/// </summary>
		[DataMember]
		public string Url { get; set; }

		/// <summary>
		/// Anbieter des Zuganges (etwa GoToMeeting, MoodleId ...)
		/// </summary>
		[DataMember]
		public string Provider { get; set; } // -> Item_Services.StypeId

		/// <summary>
		/// MeetingId im entsprechenden System (etwa GoToMeeting)
		/// </summary>
		[DataMember]
		public string MeetingId { get; set; }

		/// <summary>
		/// Passwort zum Zugang im entsprechenden System
		/// </summary>
		[DataMember]
		public string Password { get; set; }

		/// <summary>
		/// Telefonnummer
		/// </summary>
		[DataMember]
		public string Phone { get; set; }

		/// <summary>
		/// Zugangscode (etwa aus Moodle)
		/// </summary>
		[DataMember]
		public string AccessCode { get; set; }

		/// <summary>
		/// Zeitraum in dem Session verfügbar ist
		/// </summary>
		[DataMember]
		public DateTime? ValidFrom { get; set; }

		/// <summary>
		/// Zeitraum in dem Session verfügbar ist
		/// </summary>
		[DataMember]
		public DateTime? ValidTo { get; set; }

		/// <summary>
		/// Zeitpunkt der Benachrichtigung
		/// </summary>
		[IgnoreDataMember]
		public DateTime? SendAccessDataAt { get; set; }

		/// <summary>
		/// Zusatzeinstellung für Moodle - Anzeigename für Moodle-Kurs
		/// </summary>
		[IgnoreDataMember]
		public string BulkMailName { get; set; }

		/// <summary>
		/// Zusatzeinstellung für Moodle - Berichtfeld für Moodle-Kurs
		/// </summary>
		[IgnoreDataMember]
		public string BulkMailInternalIdColumn { get; set; }
	}



}
