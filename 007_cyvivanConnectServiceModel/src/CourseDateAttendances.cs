namespace cyvivan.Connect.ServiceModel
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using ServiceStack;

	/// <summary>
	/// Die Anwesenheit für einen Kurstermin
	/// </summary>
	[DataContract]
	public class CourseDateAttendances
	{
		/// <summary>
		/// Der Kurs
		/// </summary>
		[DataMember]
		public GlobalId CourseId { get; set; }

		/// <summary>
		/// Der Kurstermin für den diese Daten sind.
		/// </summary>
		[DataMember]
		public int CourseDateId { get; set; }

		/// <summary>
		/// Die Anwesenheitsinformation pro Teilnehmer
		/// </summary>
		/// <remarks>
		/// Dictionaryy, wobei Key = RegistrationId bzw. InternalRegisrationId
		/// value = <see cref="Attendance"/>
		/// </remarks>
		[ApiMember(Name = "Attendances", DataType = "Dictionary<int, Attendance>", Description = "Dictionary with InternalRegistrationIds as key and attendance as value", IsRequired = true)]
		[DataMember]
		public Dictionary<int, Attendance> AttendanceDetails { get; set; }

		/// <summary>
		/// Wenn true, wird der Tag als gesperrt behandelt
		/// </summary>
		[ApiMember(Name = "Readonly", DataType = "bool", Description = "Readonly", IsRequired = true)]
		[DataMember]
		public bool Readonly { get; set; }
	}

	/// <summary>
	/// Ein Grund für die (Nicht-)Anwesenheit
	/// </summary>
	[DataContract]
	public class AttendanceReason
	{
		// Reason rows of the Privoria plug-in (TUSR1: note, hours, minutes); not part of the data contract.
		public string Comment { get; set; }
		public int? Hours { get; set; }
		public int? Minutes { get; set; }

		/// <summary>
		/// Die (in CYVIVAN-Datenverwaltung) eindeutige Id des Grunds
		/// </summary>
		/// <remarks>
		/// Dies kann eine alphanumerische Verschlüsselung sein. Ist immer 3-8 Zeichen lang.
		/// </remarks>
		[DataMember]
		public string Code { get; set; }

		/// <summary>
		/// Die aus der CYVIVAN-Datenverwaltung stammmende Translation des Standard-Textes für den Code in der und für die Browsercultur
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Die aus der CYVIVAN-Datenverwaltung stammmende Translation der Beschreibung des Standard-Textes für den Code in der und für die Browsercultur
		/// </summary>
		[DataMember]
		public string Description { get; set; }
	}

	/// <summary>
	/// Die Anwesenheitsinformation wird zu einem Kurstermin für einen teilnehmenden Kunden vorgehalten
	/// </summary>
	[DataContract]
	public class Attendance
	{
		/// <summary>
		/// Der Kurs
		/// </summary>
		[DataMember]
		public string CourseId { get; set; }

		/// <summary>
		/// Der Kurstermin für den diese <see cref="Present"/> Datum gilt
		/// </summary>
		[DataMember]
		public int CourseDateId { get; set; }

		/// <summary>
		/// Die für diesen Kurs einmalige Id für die Anmeldung
		/// </summary>
		[DataMember]
		public int InternalRegistrationId { get; set; }

		/// <summary>
		/// Wurde die Anwesenheit dieses Teilnehmers wurde zu diesem Zeitpunkt.
		/// </summary>
		[DataMember]
		public bool Present { get; set; }

		/// <summary>
		/// Die Information zum Original-Termin dieser Anwesenheit
		/// </summary>
		[DataMember]
		public AttendanceType AttendanceType { get; set; }

		/// <summary>
		/// Der Grund für die Antwort besser auf den nicht-anwesenden Kurstermin angegeben
		/// </summary>
		[DataMember]
		public AttendanceReason Reason { get; set; }
	}    
}
