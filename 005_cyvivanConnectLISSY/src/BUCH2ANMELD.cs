using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
	/// <summary>
	/// A payment booked on a registration (ANMELD_ID); CONTEXT_ID ties it to the fee row it
	/// settles.
	/// </summary>
	[Schema("dbo")]
	public class BUCH2ANMELD : IHasId<int>
	{
		[Alias("BUCH2ANMELD_ID")]
		[Required]
		public int Id { get; set; }

		public int ANMELD_ID { get; set; }
		public int TEIL_ID { get; set; }
		public int FIRMA_ID { get; set; }
		public int? KONTO_ID { get; set; }
		public DateTime? DATUM { get; set; }
		public DateTime? BDATUM { get; set; }
		public string ZAHLFORM { get; set; }
		public decimal? BETRAG { get; set; }
		public string INFO { get; set; }
		public string STATUS { get; set; }
		public string SK { get; set; }
		public string KST { get; set; }
		public string KT { get; set; }
		public string HHSTELLE { get; set; }
		public string BPERSON { get; set; }
		public Guid? CONTEXT_ID { get; set; }
		public DateTime? EXPORT_DATUM { get; set; }
		public Guid ROWID { get; set; }

		/// <summary>A copy of the booking with the same values, e.g. to book it on another registration.</summary>
		public BUCH2ANMELD Clone() => (BUCH2ANMELD)MemberwiseClone();
	}
}
