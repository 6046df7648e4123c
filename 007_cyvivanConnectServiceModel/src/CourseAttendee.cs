namespace cyvivan.Connect.ServiceModel
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Ein Teilnehmer für die Anwesenheitskontrolle
	/// </summary>
	[DataContract]
	public class CourseAttendee : Person
	{
		/// <summary>
		/// Die in der Datenbank eindeutige Nummer
		/// </summary>
        [DataMember]
		public int InternalRegistrationId { get; set; }

		/// <summary>
		/// Gibt an auf welchem Level die gebuchte Anmeldung stattudnen hatt
		/// </summary>
		[DataMember]
		public RegistrationLevel RegistrationLevel { get; set; }

		/// <summary>
		/// Optinale Varianten, Variantenname => Arrray mit Listenoptionen
		/// </summary>
		[DataMember]
		public IDictionary<string, string[]> Variations { get; set; }

		// Attendance export of the Privoria plug-in (AttendanceRepository.GetAttendances); not part of the data contract.
		public CourseDateAttendance[] AttendanceRecords { get; set; }
		public AttendanceConfirmation Confirmation { get; set; }
	}    
}
