/*
 * Maps rows of the ZAHLUNG table, and a second class, ZAHLUNG_GS, reads and writes the same table
 * with an extra gutscheinid column. Callers can create an empty instance or one prefilled with
 * today's date, the current time, and zeros or fixed strings. Clone copies an instance field by
 * field.
 */
using System;
using System.Diagnostics;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    [DebuggerDisplay("Id={ID}, KNR={KNR}, TNR={TNR}, BELEG_ID={BELEGID}, ART={ART}, BETRAG={BETRAG}, TEXT={TEXT}")]
    public class ZAHLUNG: IHasModifiedDate
	{
        /// <summary>
        /// Leaves every property at its default: null for all nullable and string properties, and 0
        /// for ID.
        /// </summary>
        public ZAHLUNG(){}
            
        /// <summary>
        /// With true, this fills the listed properties; with false, it behaves like the
        /// parameterless constructor. KNR, TNR, ART, TEXT, GEB_ART, FAELLIGKEIT and the other
        /// unlisted properties stay null, and ID stays 0.
        /// </summary>
        public ZAHLUNG(bool withDefaultValues)
        {
            if(withDefaultValues)
            {
			    ZAHL_AUS_ID = 0;
			    DATUM = DateTime.Now.Date;
			    // HH is the 24-hour clock, so 2:05 pm gives 14:05. In a custom format the colon is
			    // replaced by the current culture's time separator.
			    UHRZEIT = DateTime.Now.ToString("HH:mm");
			    BETRAG = 0.0M;
			    FAKTOR = 0.0M;
			    EINZELPREIS = 0.0M;
			    ABW_NR = 0;
			    ABW_TYP = "";
			    ZBJahr = "";
			    ZBLfdNr = 0;
			    ZBDruckID = 0;
			    Zahlnummer = 0;
			    // Status starts as four spaces and asvg as one space, not as empty strings, while
			    // preiskat starts at -1 rather than 0.
			    Status = "    ";
			    preiskat = -1;
			    org_zahlid = 0;
			    kasse_id = 0;
			    intern = "F";
			    rchg_info = "";
			    rchg_sort = 0;
			    asvg = " ";
			    belegid_tn = 0;
			    konto2 = "";
			    zahlart = "";
			    zpf = 0;
			    bankid = 0;
                matid = null;
                ih_honart = null;
                ih_dkid = null;
                ih_rpid = null;
                quittung_id = null;
            }
        }        

		[Required]
		[PrimaryKey]
		public int ID { get; set; }
        /// <summary>
        /// BELEGID declares a reference to the BELEGUNG type, which OrmLite turns into a foreign
        /// key when it creates the table. A null value means no linked row.
        /// </summary>
        [References(typeof(BELEGUNG))]
        public int? BELEGID { get; set; }
		public String KNR { get; set; }
		public int? TNR { get; set; }
		public String TYP { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		public String ART { get; set; }
		public int? GEB_ART { get; set; }
		public String SOLL_IST { get; set; }
		public int? ZAHL_AUS_ID { get; set; }
		public DateTime? DATUM { get; set; }
		public String UHRZEIT { get; set; }
		public String TEXT { get; set; }
		public String BELEG { get; set; }
		public decimal? BETRAG { get; set; }
		public String KONTO { get; set; }
		public String KOSTENST { get; set; }
		public String KOSTENTR { get; set; }
		public DateTime? FAELLIGKEIT { get; set; }
		public decimal? FAKTOR { get; set; }
		public decimal? EINZELPREIS { get; set; }
		public int? MWST { get; set; }
		public int? ABW_NR { get; set; }
		public String ABW_TYP { get; set; }
		public String DP { get; set; }
		public String ZBJahr { get; set; }
		public int? ZBLfdNr { get; set; }
		public int? ZBDruckID { get; set; }
		public int? Zahlnummer { get; set; }
		public String Status { get; set; }
		public int? preiskat { get; set; }
		public int? kursgeb_id { get; set; }
		public int? org_zahlid { get; set; }
		public int? kasse_id { get; set; }
		public String rchg_info { get; set; }
		public int? rchg_sort { get; set; }
		public String intern { get; set; }
		public String asvg { get; set; }
		public int? belegid_tn { get; set; }
		public String konto2 { get; set; }
		public String zahlart { get; set; }
		public int? zpf { get; set; }
		public int? bankid { get; set; }
		public int? matid { get; set; }
		public String ih_honart { get; set; }
		public int? ih_dkid { get; set; }
		public int? ih_rpid { get; set; }
		public int? quittung_id { get; set; }
        /// <summary>
        /// Returns a shallow copy; every property is a string or a value type, so changing the copy
        /// leaves the original unchanged. The copy keeps the same ID, so it maps to the same
        /// primary key until ID is changed. Called on a ZAHLUNG_GS, it returns a ZAHLUNG_GS, which
        /// a cast can reach.
        /// </summary>
        public ZAHLUNG Clone()
        {
            return (ZAHLUNG)MemberwiseClone();
        }
	}
	
	/// <summary>
	/// Alias points this subclass at the ZAHLUNG table, so it maps the same rows with the inherited
	/// columns plus gutscheinid. It has only the parameterless constructor, so the prefilled
	/// defaults of ZAHLUNG(bool) are not available through it.
	/// </summary>
	[Alias("ZAHLUNG")]
	public class ZAHLUNG_GS: ZAHLUNG
	{
		public int? gutscheinid { get; set; }
	}
}
