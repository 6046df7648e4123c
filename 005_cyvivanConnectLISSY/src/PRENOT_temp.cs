/*
 * Maps one row of dbo.PRENOT_temp for ServiceStack OrmLite. Each public property becomes a column
 * of the same name, and Id is read and written through the ID column.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
    [Schema("dbo")]
    public class PRENOT_temp
        : IHasId<Int32>
    {
        /// <summary>
        /// Every reference to another row is nullable here, so a row can be written before any of
        /// these links are known; an unset value is stored as null.
        /// </summary>
        public Int32? anmeld_id { get; set; }
        public Int32? kurs_id { get; set; }
        public Int32? teiln_id { get; set; }
        public Int32? ADRESSEn_ID { get; set; }
        public Int32? BAnkkonten_id { get; set; }
        public Int32? mandat_id { get; set; }
        public String TN_HERR_FRAU { get; set; }
        public String TN_NAME_VORNAME { get; set; }
        public String STRASSE { get; set; }
        public String TN_PLZ { get; set; }
        public String ORT { get; set; }
        public String TN_NR { get; set; }
        public String TN_EMAIL { get; set; }
        public String MANDAT_REFERENZ { get; set; }
        public String GLAEUBIGER_ID { get; set; }
        public DateTime? SEPA_AUSFUEHRUNG_DAT { get; set; }
        public String KURS_KNR { get; set; }
        public String KURS_PERIODE { get; set; }
        public String KURS_TITEL1 { get; set; }
        public String KURS_TITEL2 { get; set; }
        public String KURS_DOZENTEN { get; set; }
        public String KURS_RAUM { get; set; }
        public String KURS_TNINFO { get; set; }
        public String KURS_BEGINN_D_TXT { get; set; }
        public String KURS_ENDE_D_TXT { get; set; }
        public String KURS_TERMINE { get; set; }
        /// <summary>
        /// Decimal keeps the amount exact, and null means no amount was stored, which is not the
        /// same as zero.
        /// </summary>
        public Decimal? GESAMT_BETRAG_FAELIG { get; set; }
        public String BANK_IBAN { get; set; }
        public String BANK { get; set; }
        public String BANK_BIC { get; set; }
        public Int32? TERM_ANZ { get; set; }

        /// <summary>
        /// AutoIncrement makes OrmLite leave Id out of the INSERT and let the database assign it,
        /// so a value set beforehand is not written.
        /// </summary>
        [Alias("ID")]
        [AutoIncrement]
        public Int32 Id { get; set; }
        
    }
}
