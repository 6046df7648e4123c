/*
 * Maps a row of person, account, SEPA and amount columns, keyed by an ID the caller supplies. The
 * edit stamps BEARBEITER and BEARBDATUM sit alongside GEN_DAT, XFER_DATUM and Storno_Am.
 */
using System;
using System.Diagnostics;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    [DebuggerDisplay("Id={ID}, ZAHLNR={ZAHLNR}, PERSNR={PERSNR}, BELEG_ID={BELEGID}, KURS={KURS}, BETRAG={BETRAG}")]
	public class ZAHL_AUS: IHasModifiedDate
	{
		[Required]
		[PrimaryKey]
		public int ID { get; set; }
		public int? ZAHLNR { get; set; }
		public string PERSTYP { get; set; }
		public int? PERSNR { get; set; }
		public String KURS { get; set; }
		public String NAME_0 { get; set; }
		public String NAME_1 { get; set; }
		public String VERWENZW_0 { get; set; }
		public String VERWENZW_1 { get; set; }
		public String VERWENZW_2 { get; set; }
		/// <summary>
		/// BETRAG and Netto are Double? here, while ZAHLUNG uses decimal? for BETRAG. Copying
		/// amounts between the two therefore needs an explicit cast, and the conversion can round.
		/// </summary>
		public Double? BETRAG { get; set; }
		public String BLZ { get; set; }
		public String KONTO { get; set; }
		public String TYP { get; set; }
		public DateTime? GEN_DAT { get; set; }
		public DateTime? XFER_DATUM { get; set; }
		public String KORE_KTO { get; set; }
		public String KORE_KST { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		public Double? Netto { get; set; }
		public String Iban { get; set; }
		public String Bic { get; set; }
		public String Sepa { get; set; }
		public String Mandatrefid { get; set; }
		public String Vwz_Sepa { get; set; }
		public DateTime? Storno_Am { get; set; }
		public String bankbez { get; set; }
        public int? mandant { get; set; }
	}
}
