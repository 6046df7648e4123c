/*
 * OrmLite mapping of the ANMELDUNG table in the dbo schema. The key column ANMELD_ID is exposed as
 * Id to satisfy IHasId<int>, and the other properties map to columns of the same name.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.LISSY
{
	/// <summary>
	/// A registration of a participant for a course with its status, payment data and the totals
	/// SOLL (due), IST (paid) and REST (open).
	/// </summary>
	[Schema("dbo")]
	public class ANMELDUNG : IHasId<int>
	{
		[Alias("ANMELD_ID")]
		[Required]
		public int Id { get; set; }

		public int KURS_ID { get; set; }
		public int TEILN_ID { get; set; }
		public int FIRMA_ID { get; set; }
		public int? KONTO_ID { get; set; }
		public DateTime? DATUM { get; set; }
		public DateTime? ABDATUM { get; set; }
		public string ABMELDEGRUND { get; set; }
		public string ANMELDEART { get; set; }
		/// <summary>
		/// The booking code compares STATUS with the text "Angemeldet" and turns it into a
		/// RegistrationLevel with ToRegistrationLevel.
		/// </summary>
		public string STATUS { get; set; }
		public decimal? SOLL { get; set; }
		public decimal? IST { get; set; }
		/// <summary>
		/// PayRegistrationWithUserBalance compares the credit total with REST, where null counts as
		/// 0.
		/// </summary>
		public decimal? REST { get; set; }
		public string KASSENZEICHEN { get; set; }
		public string INFO { get; set; }
		public Guid ROWID { get; set; }
		public string ZAHLFORM { get; set; }
		public string NEUFORM { get; set; }
		public string DEBITOR { get; set; }
		public string RECHNUNG { get; set; }
		public int? RECHNUNG_ID { get; set; }
		public string BANK_ALT { get; set; }
		public string RECH_ALT { get; set; }
		/// <summary>
		/// The cooperation queries leave out rows whose QUELLE is "cyvivanKOOP"; rows with a null
		/// QUELLE are kept.
		/// </summary>
		public string QUELLE { get; set; }
		public int? WEB_TAN { get; set; }
		public string SPERRE { get; set; }
		public string FELD19 { get; set; }
		public string FELD20 { get; set; }
		public string ERMGRUPPE { get; set; }
		public string KURS_VARIANTE_TYP { get; set; }
	}
}
