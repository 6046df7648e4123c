/*
 * Flat result row for a KOSTEN2KURS entry joined with its cost definition; each property is filled
 * from the result column with the matching name.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using System;

namespace cyvivan.Connect.LISSY
{
    public class Kosten2KursKostenJoin
    {
        /// <summary>
        /// Alias maps the KOSTEN2KURS_ID column to Id.
        /// </summary>
        [Alias("KOSTEN2KURS_ID")]
        [Required]
        public int Id { get; set; }

        [Required]
        public int KURS_ID { get; set; }

        public int? KOSTEN_ID { get; set; }

        public decimal? PREIS { get; set; }

        public decimal? MWST { get; set; }

        public DateTime? DATUM { get; set; }

        public string STATUS { get; set; }

        public string INFO { get; set; }

        public string TYP { get; set; }

        public double? LFD { get; set; }

        public string ZAHLUNGSPLAN { get; set; }

        /// <summary>
        /// KBAS_ID and the KOSTEN_*, SK, KST, KT and lower-case kosten_* fields are columns of the
        /// joined cost definition, not of KOSTEN2KURS.
        /// </summary>
        public decimal? KBAS { get; set; }

        public string AUTO { get; set; }

        public int? KBAS_ID { get; set; }

        public string KOSTEN_BEZ { get; set; }

        public string KOSTEN_TYP { get; set; }

        public decimal? KOSTEN_PREIS { get; set; }

        public decimal? KOSTEN_MWST { get; set; }

        public string KOSTEN_STELLE { get; set; }

        public string KOSTEN_VOR { get; set; }

        public string KOSTEN_VORTYP { get; set; }

        public string KOSTEN_IMMER { get; set; }

        public string KOSTEN_NIE { get; set; }

        public string SK { get; set; }

        public string KST { get; set; }

        public string KT { get; set; }

        public string kosten_neutral { get; set; }

        public int? kosten_mwst_id { get; set; }

        public string kosten_aktiv { get; set; }
    }
}
