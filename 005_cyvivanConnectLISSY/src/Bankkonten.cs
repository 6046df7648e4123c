using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
	/// <summary>
	/// A bank account of an address (Adressen_ID); further holders are linked through
	/// BANKKONTEN2ADR. AKTIV, HAUPT and GELOESCHT hold J/N.
	/// </summary>
	[Schema("dbo")]
	public class Bankkonten : IHasId<int>
	{
		[Alias("BANKKONTEN_ID")]
		[Required]
		public int Id { get; set; }

		public int? Adressen_ID { get; set; }
		public string Kontotyp { get; set; }
		public string Kontonummer { get; set; }
		public string BANK { get; set; }
		public string BLZ { get; set; }
		public string IBAN { get; set; }
		public string BIC { get; set; }
		public string HAUPT { get; set; }
		public string AKTIV { get; set; }
		public string GELOESCHT { get; set; }
	}

	/// <summary>The log of an account: its creation and the mandates recorded for it.</summary>
	[Schema("dbo")]
	public class BankkontenLOG : IHasId<int>
	{
		[Alias("BankkontenLOG_ID")]
		[Required]
		public int Id { get; set; }

		public int Bankkonten_ID { get; set; }
		public string Art { get; set; }
		public System.DateTime? Datum { get; set; }
		public int Mandat_ID { get; set; }
		public System.DateTime? Mandat_Datum { get; set; }
		public int Mandat_Buchung { get; set; }
	}

	/// <summary>Links an account to a further address that may use it; HAUPT marks its main account.</summary>
	[Schema("dbo")]
	public class BANKKONTEN2ADR : IHasId<int>
	{
		[Alias("BANKKONTEN2ADR_ID")]
		[Required]
		public int Id { get; set; }

		public int ADRESSEN_ID { get; set; }
		public int BANKKONTEN_ID { get; set; }
		public string HAUPT { get; set; }
	}
}
