/*
 * Maps KURS_GEB rows, each holding a KNR string, decimal GEBUEHR and ERM_GEB amounts, an int? MWST
 * and accounting strings. ID is drawn from SEQ_AUTO_KURS_GEB on insert.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.FluentValidation;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KURS_GEB : IHasModifiedDate
    {
        /// <summary>
        /// The key is generated from the sequence, so new rows leave ID at 0 and read the assigned
        /// value back after insert.
        /// </summary>
        [AutoIncrement]
        [Sequence(Name = "SEQ_AUTO_KURS_GEB")]
        [PrimaryKey]
        public int ID { get; set; }
        public string KNR { get; set; }
        public int? SCHLUESSEL { get; set; }
        public int? GEBART { get; set; }
        /// <summary>
        /// GEBUEHR and ERM_GEB are separate stored decimals, and the class derives neither from the
        /// other or from MWST.
        /// </summary>
        public decimal? GEBUEHR { get; set; }
        public decimal? ERM_GEB { get; set; }
        public string ERMAESSIGBAR { get; set; }
        public string BEZEICHNUNG { get; set; }
        public string KONTO { get; set; }
        public string KOSTENST { get; set; }
        public string KOSTENTR { get; set; }
        /// <summary>
        /// MWST is an int?, so a fractional rate cannot be stored here.
        /// </summary>
        public int? MWST { get; set; }
        public DateTime? FAELLIGKEIT { get; set; }
        public string DP { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string BEARBEITER { get; set; }
        public string info { get; set; }
        public string fortlaufend { get; set; }
    }
}
