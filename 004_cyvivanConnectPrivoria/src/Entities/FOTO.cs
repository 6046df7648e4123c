/*
 * Maps one row of an OrmLite table whose columns come in six numbered slots: six binary image
 * columns and, for each slot 1 to 6, matching text, editor and date columns. On insert, ID comes
 * from the Oracle sequence named by the constant, or from auto-increment on other dialects. The
 * twelve date properties of a new instance start at Constants.MINDATE rather than null.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

// ReSharper disable InconsistentNaming
namespace cyvivan.Connect.Privoria.Entities
{
	public class FOTO
	{
        /// <summary>
        /// The Sequence attribute on ID uses this constant, so renaming the database sequence needs
        /// only this one edit.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_AUTO_FOTO";
	    /// <summary>
	    /// Sets each BEARBDATUM and ERFASSTAM slot, 1 through 6, to Constants.MINDATE, so an
	    /// instance saved without touching them writes that value instead of null. All other
	    /// properties keep their defaults: null for strings and arrays, and 0 for NR and ID.
	    /// </summary>
	    public FOTO()
		{
            BEARBDATUM1 = Constants.MINDATE;
            BEARBDATUM2 = Constants.MINDATE;
            BEARBDATUM3 = Constants.MINDATE;
            BEARBDATUM4 = Constants.MINDATE;
            BEARBDATUM5 = Constants.MINDATE;
            BEARBDATUM6 = Constants.MINDATE;
            ERFASSTAM1 = Constants.MINDATE;
            ERFASSTAM2 = Constants.MINDATE;
            ERFASSTAM3 = Constants.MINDATE;
            ERFASSTAM4 = Constants.MINDATE;
            ERFASSTAM5 = Constants.MINDATE;
            ERFASSTAM6 = Constants.MINDATE;
		}

		/// <summary>
		/// The database fills ID on insert, so code creating a FOTO can leave it at 0.
		/// </summary>
		[PrimaryKey]
		[AutoIncrement, Sequence(ORACLE_PK_SEQUENCE_NAME)]
		public int ID { get; set; }
		public string TYP { get; set; }
		public int NR { get; set; }
		/// <summary>
		/// GRAFIK through GRAFIK6 hold raw bytes, one array per slot. A null array maps to a null
		/// column.
		/// </summary>
		public byte[] GRAFIK { get; set; }
		public byte[] GRAFIK2 { get; set; }
		public byte[] GRAFIK3 { get; set; }
		public byte[] GRAFIK4 { get; set; }
		public byte[] GRAFIK5 { get; set; }
		public byte[] GRAFIK6 { get; set; }
		public String KNR { get; set; }
		public String BRSTATUS1 { get; set; }
		public String BRSTATUS2 { get; set; }
		public String BRSTATUS3 { get; set; }
		public String BRSTATUS4 { get; set; }
		public String BRSTATUS5 { get; set; }
		public String BRSTATUS6 { get; set; }
		public String UNTERTITEL1 { get; set; }
		public String UNTERTITEL2 { get; set; }
		public String UNTERTITEL3 { get; set; }
		public String UNTERTITEL4 { get; set; }
		public String UNTERTITEL5 { get; set; }
		public String UNTERTITEL6 { get; set; }
		public String ANZEIGEWEB1 { get; set; }
		public String ANZEIGEWEB2 { get; set; }
		public String ANZEIGEWEB3 { get; set; }
		public String ANZEIGEWEB4 { get; set; }
		public String ANZEIGEWEB5 { get; set; }
		public String ANZEIGEWEB6 { get; set; }
		public String BESCHREIBUNG_BF1 { get; set; }
		public String BESCHREIBUNG_BF2 { get; set; }
		public String BESCHREIBUNG_BF3 { get; set; }
		public String BESCHREIBUNG_BF4 { get; set; }
		public String BESCHREIBUNG_BF5 { get; set; }
		public String BESCHREIBUNG_BF6 { get; set; }
		public String ANZEIGEPROGHEFT1 { get; set; }
		public String ANZEIGEPROGHEFT2 { get; set; }
		public String ANZEIGEPROGHEFT3 { get; set; }
		public String ANZEIGEPROGHEFT4 { get; set; }
		public String ANZEIGEPROGHEFT5 { get; set; }
		public String ANZEIGEPROGHEFT6 { get; set; }
		public String COPYRIGHT1 { get; set; }
		public String COPYRIGHT2 { get; set; }
		public String COPYRIGHT3 { get; set; }
		public String COPYRIGHT4 { get; set; }
		public String COPYRIGHT5 { get; set; }
		public String COPYRIGHT6 { get; set; }
		public String BEZUGSQUELLE1 { get; set; }
		public String BEZUGSQUELLE2 { get; set; }
		public String BEZUGSQUELLE3 { get; set; }
		public String BEZUGSQUELLE4 { get; set; }
		public String BEZUGSQUELLE5 { get; set; }
		public String BEZUGSQUELLE6 { get; set; }
		public String BEARBEITER1 { get; set; }
		/// <summary>
		/// Each slot groups an editor, an edit date, a creator and a creation date. Both dates are
		/// nullable, so a row loaded from the database can still hold null here even though the
		/// constructor starts them at Constants.MINDATE.
		/// </summary>
		public DateTime? BEARBDATUM1 { get; set; }
		public String ERFASSTVON1 { get; set; }
		public DateTime? ERFASSTAM1 { get; set; }
		public String BEARBEITER2 { get; set; }
		public DateTime? BEARBDATUM2 { get; set; }
		public String ERFASSTVON2 { get; set; }
		public DateTime? ERFASSTAM2 { get; set; }
		public String BEARBEITER3 { get; set; }
		public DateTime? BEARBDATUM3 { get; set; }
		public String ERFASSTVON3 { get; set; }
		public DateTime? ERFASSTAM3 { get; set; }
		public String BEARBEITER4 { get; set; }
		public DateTime? BEARBDATUM4 { get; set; }
		public String ERFASSTVON4 { get; set; }
		public DateTime? ERFASSTAM4 { get; set; }
		public String BEARBEITER5 { get; set; }
		public DateTime? BEARBDATUM5 { get; set; }
		public String ERFASSTVON5 { get; set; }
		public DateTime? ERFASSTAM5 { get; set; }
		public String BEARBEITER6 { get; set; }
		public DateTime? BEARBDATUM6 { get; set; }
		public String ERFASSTVON6 { get; set; }
		public DateTime? ERFASSTAM6 { get; set; }
		public String VIDFREIGABE1 { get; set; }
		public String VIDFREIGABE2 { get; set; }
		public String VIDFREIGABE3 { get; set; }
		public String VIDFREIGABE4 { get; set; }
		public String VIDFREIGABE5 { get; set; }
		public String VIDFREIGABE6 { get; set; }

	}
}
