namespace cyvivan.Connect.ServiceModel
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Das Ergebnis der Rechnungsstellung für eine Zuweisung
	/// </summary>
	[DataContract]
	public class BillingResult
	{
		/// <summary>
		/// Resultierendes Honorar für diese Zuweisung
		/// </summary>
		[DataMember]
		public double FeeTotal { get; set; }

		/// <summary>
		/// Honorar pro <seealso cref="TotalUnitCount"/>
		/// </summary>
		[DataMember]
		public double FeePerUnitCount { get; set; }

		/// <summary>
		/// Tatsächliche Anzahl an Unterrichtstagen für die <seealso cref="FeeTotal"></seealso> gilt
		/// </summary>
		[DataMember]
		public double TotalUnitCount { get; set; } // UF

		/// <summary>
		/// Was wurde für die Fahrtkosten berechnet.
		/// </summary>
		[DataMember]
		public double TravelCostTotal { get; set; }

		/// <summary>
		/// Weitere Zusatzkosten die vergütet werden.
		/// </summary>
		[DataMember]
		public double ExpensesTotal { get; set; }

		/// <summary>
		/// Die Zuweisung der Lehrkraft wird mit diesem Betrag abgerechnet.
		/// </summary>
		[DataMember]
		public double TotalFees { get; set; }
	}
}
