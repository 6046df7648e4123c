/*
 * Maps a row with many of the same columns as ZAHL_AUS, minus BLZ, KONTO, TYP and the KORE
 * columns, plus Faelligkeit and Glaeubiger_Id. ID is supplied by the caller, and ZAHLNR is
 * declared before it.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class ZAHL_EIN
	{
		public int? ZAHLNR { get; set; }
		[Required]
		[PrimaryKey]
		public int ID { get; set; }
		public String PERSTYP { get; set; }
		public int? PERSNR { get; set; }
		public String KURS { get; set; }
		public String NAME_0 { get; set; }
		public String NAME_1 { get; set; }
		public String VERWENZW_0 { get; set; }
		public String VERWENZW_1 { get; set; }
		public String VERWENZW_2 { get; set; }
		/// <summary>
		/// BETRAG and Netto are Double?, the same type as in ZAHL_AUS, so values pass between the
		/// two without conversion.
		/// </summary>
		public Double? BETRAG { get; set; }
		public DateTime? GEN_DAT { get; set; }
		public DateTime? XFER_DATUM { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		public Double? Netto { get; set; }
		public String Iban { get; set; }
		public String Bic { get; set; }
		public String Sepa { get; set; }
		public String Mandatrefid { get; set; }
		public DateTime? Faelligkeit { get; set; }
		public String Glaeubiger_Id { get; set; }
		public String Vwz_Sepa { get; set; }
	}
}
