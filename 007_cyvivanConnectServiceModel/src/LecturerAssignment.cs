namespace cyvivan.Connect.ServiceModel
{
	using System;
    using System.Runtime.Serialization;

	/// <summary>
	/// Die Zuweisung eines Dozenten den einem Kurs
	/// </summary>
    [DataContract]
    public class LecturerAssignment
    {
		/// <summary>
		/// Id der Zuweisung
		/// </summary>
	    [DataMember]
	    public int Id { get; set; }

		/// <summary>
		/// Aktueller Kurs (Zuweisungen von Dozenten gibt nur zu aktuellen Kursen)
		/// </summary>
	    [DataMember]
	    public GlobalId CourseId { get; set; }

		/// <summary>
		/// Der Dozent
		/// </summary>
		[DataMember]
		public GlobalId LecturerId { get; set; }

		/// <summary>
		/// Einzelunte dieser Zuweisung
		/// </summary>
		[DataMember]
		public LecturerAssignmentFees Fees { get; set; }

		/// <summary>
		/// Daten des Dozentenvertrages
		/// </summary>
		[DataMember]
	    public string ContractInfo { get; set; }

	    /// <summary>
	    /// Minuten pro Voreinstellungseinheit (vor Klons)
	    /// </summary>
		[DataMember]
	    public short MinutesPerUnitCount { get; set; }

	    /// <summary>
	    /// Erfasst wann der Vertrag von der Lehrkraft abgeschickt wurde.
	    /// </summary>
		[DataMember]
	    public DateTime? ContractSignatureDate { get; set; }

	    /// <summary>
	    /// Erfasst wann der Dozent den Vertrag wieder abgelehnt hatt.
	    /// </summary>
		[DataMember]
	    public DateTime? ContractRejectionDate { get; set; }

		/// <summary>
		/// Wird gesetzt wenn der Vertrag ausgedruckt wird.
		/// </summary>
		[DataMember]
	    public DateTime? ContractPrintDate { get; set; }

		/// <summary>
		/// Zeitpunkt des Versands des Vertrages.
		/// </summary>
		[DataMember]
	    public DateTime? ContractSendAtDate { get; set; }
    }

	/// <summary>
	/// Die Einzelposten einer Zuweisung von Lehrkraft->Kurs
	/// </summary>
	/// <remarks>
	/// Diese Daten werden als Grundlage für die Rechnung durch normale Anmeldungen herangezogen
	/// um so eine Abrechnung zu erstellen
	/// </remarks>
	[DataContract]
	public class LecturerAssignmentFees
	{
		/// <summary>
		/// Tatsächliche Anzahl an Unterrichtseinheiten (abgerechnet)
		/// </summary>
		[DataMember]
		public double LessonUnitCount { get; set; }

		/// <summary>
		/// Vertrag: Pro Einheit bezahlt.
		/// </summary>
		[DataMember]
		public double LessonUnitFee { get; set; }

		/// <summary>
		/// Anzahl der zu Reisenden Einheiten (Hin--und Rückfahren)
		/// </summary>
		[DataMember]
		public double TravelUnitCount { get; set; }

		/// <summary>
		/// Die Entfernung in km in die gereist wird (für nur einen Anreiseweg)
		/// </summary>
		/// <remarks>Die Kosten der Rückfahrt werden extra berücksichtigt.</remarks>
		[DataMember]
		public double TravelDistance { get; set; }

		/// <summary>
		/// Die Kilometerpauschale
		/// </summary>
		[DataMember]
		public double TravelFee { get; set; }

	    /// <summary>
	    /// Zusätzliche Kosten, matierielle und andere Reisekosten, Reisezeit, <c>Sonstige</c>
	    /// </summary>
	    [DataMember]
	    public double Expenses { get; set; }

		/// <summary>
		/// Eine kurze Angabe worauf sich die Abrechnung in diesem Fall bezieht, wenn nicht anders kenntlich der
		/// Kursname
		/// </summary>
		/// <remarks>Der Text soll als Betreff auf der Rechnung dienen können.</remarks>
	    [DataMember]
	    public string ExpensesReason { get; set; }

		/// <summary>
		/// Die Kosten sind insgesamt die Summe aller Einzelposten für diese Zuweisung
		/// </summary>
		[DataMember]
		public double TotalFees { get; set; }

		/// <summary>
		///	Anzahl der insgesamt bezahlten Kurstage (Es werden RPC-Daten in mehreren Zuweisungen verteilt)
		/// </summary>
		[DataMember]
		public double TotalPaidFees { get; set; }

	    /// <summary>
	    /// Berechnet TotalFees.
	    /// </summary>
	    public void ComputeTotalFees()
	    {
		    // Kosten für diese Zuweisung
		    TotalFees = Math.Round(
				LessonUnitCount * LessonUnitFee
				+ TravelUnitCount * TravelDistance * TravelFee
				+ Expenses, 2);
	    }
    }
}
