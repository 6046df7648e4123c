namespace cyvivan.Connect.ServiceModel
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using ServiceStack;
	using ServiceStack.DataAnnotations;

	/// <summary>
	/// Definiert alle Daten die für ein Tage-Abrechnung benötigt werden.
	/// </summary>
	/// <remarks>Nicht alle Änderungen werden in der Datenbank vorgehalten. Bei der Rechnungsstellung
	/// werden diese Änderungen als RPD übermittelt. Das puffern der Anzahl von Tagen nach Mustertag
	/// reicht hier aus.</remarks>
	[DataContract]
	public class BillableCourse
	{
		/// <summary>
		/// Der Kurs dieser Zuweisung
		/// </summary>
		[DataMember]
		public GlobalId CourseId { get; set; }

		/// <summary>
		/// Der Dozent dieser Zuweisung
		/// </summary>
		[DataMember]
		public GlobalId LecturerId { get; set; }

		/// <summary>
		/// This is the Id of the LecturerAssignment record that this billing applies to.
		/// </summary>
		[DataMember]
		public int LecturerAssignmentId { get; set; }

		/// <summary>
		/// Opulente Beschreibung des Kurses.
		/// </summary>
		[ApiMember(Name = "Course", DataType = "CourseDetails", Description = "Course", IsRequired = true)]
		[DataMember]
		public CourseDetails Course { get; set; }

		/// <summary>
		/// Liste der Kurstage dieses Kurses
		/// </summary>
		[ApiMember(Name = "BillableDates", DataType = "List<BillableCourseDate>", Description = "BillableDates", IsRequired = true)]
		[DataMember]
		public List<BillableCourseDate> BillableDates { get; set; }

		/// <summary>
		/// E-Mail-Adresse für Bestätigung.
		/// </summary>
		[DataMember]
		public string ConfirmationRecipient { get; set; }

		/// <summary>
		/// Die Zuweisung der Lehrkraft
		/// </summary>
		[DataMember]
		public LecturerAssignment LecturerAssignment { get; set; }

		/// <summary>
		/// Information zum Kurstyp, für die Berechnung Online-Kurs mit Präsenztag
		/// </summary>
		[DataMember]
		public CourseBillingMode CourseBillingMode { get; set; }

		/// <summary>
		/// Tage haben sich geändert.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		public bool HasDateChanges
		{
			// HasDateChanges is computed and never stored or serialized (Ignore,
			// IgnoreDataMember). A null BillableDates list counts as unchanged. Any insert, update
			// or delete on any date counts, so one changed date out of ten returns true.
			get
			{
				var bd = BillableDates;
				if (bd == null)
					return false;

				// Es ist egal welche Änderung in Datum oder Tag geschehen...
				// ReSharper disable once PossibleNullReferenceException
				return bd.Any(d => d.DbChangeAction == DbChangeAction.insert || d.DbChangeAction == DbChangeAction.update || d.DbChangeAction == DbChangeAction.delete);
			}

		}
	}

}
