/*
 * Maps GUTSCHEINE and its GUTSCHEINEPROTOKOLL rows. Both have sequence-generated int keys, and
 * each log row names its parent through gutscheinid.
 */
using System;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack.FluentValidation;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class GUTSCHEINEPROTOKOLL
    {
        /// <summary>
        /// The key comes from SEQ_AUTO_GUTSCHEINEPROTOKOLL on insert, and this class has no
        /// constant holding that name.
        /// </summary>
        [Required]
        [PrimaryKey]
        [AutoIncrement]
        [Sequence(Name = "SEQ_AUTO_GUTSCHEINEPROTOKOLL")]
        public int id { get; set; }

        /// <summary>
        /// [References] declares gutscheinid as pointing at GUTSCHEINE's key. Because the column is
        /// a non-null int, an unset value is stored as 0.
        /// </summary>
        [References(typeof(GUTSCHEINE))]
        public int gutscheinid { get; set; }
        public DateTime? datum { get; set; }
        public string bearbeiter { get; set; }
        public string bemerkung { get; set; }
        public decimal betrag { get; set; }
        public int belegid { get; set; }
        public string typ { get; set; }
        public string woher { get; set; }
    }


    public class GUTSCHEINE
    {
        /// <summary>
        /// The Sequence attribute repeats this literal rather than using the constant, so both must
        /// change together.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_AUTO_GUTSCHEINE";

        [AutoIncrement]
        [Sequence(Name = "SEQ_AUTO_GUTSCHEINE")]
        [PrimaryKey]
        public int id { get; set; }
        public string code { get; set; }
        public string nummer { get; set; }
        /// <summary>
        /// betrag, betrag_offen and web_offen are non-nullable decimals, so a new object that never
        /// sets them is saved with 0.
        /// </summary>
        public decimal betrag { get; set; }
        public decimal betrag_offen { get; set; }
        public decimal web_offen { get; set; }
        public DateTime? gueltig_von { get; set; }
        public DateTime? gueltig_bis { get; set; }
        public int gekauft_von { get; set; }
        public DateTime? gekauft_am { get; set; }
        public DateTime? gesendet_am { get; set; }
        public string bonus { get; set; }
        public string name_empfaenger { get; set; }
        public string zahlart { get; set; }
        public string beleg_id { get; set; }
        public string geloescht { get; set; }

        /// <summary>
        /// [Reference] makes Protokolle a loaded relation instead of a column. Plain selects leave
        /// it null, and only OrmLite's reference-loading and reference-saving calls fill or write
        /// it.
        /// </summary>
        [Reference]
        public List<GUTSCHEINEPROTOKOLL> Protokolle { get; set; }
    }
}
