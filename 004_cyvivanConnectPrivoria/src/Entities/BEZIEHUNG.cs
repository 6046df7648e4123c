/*
 * Maps BEZIEHUNG rows for OrmLite. Each row holds two TYP/NR column pairs, the nullable dates
 * GUELTIG_VON and GUELTIG_BIS, and PRIO1 and PRIO2.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class BEZIEHUNG : IHasModifiedDate
    {
        /// <summary>
        /// AutoIncrement keeps id out of INSERT statements. On databases that use sequences,
        /// OrmLite draws the value from SEQ_AUTO_BEZIEHUNG, so that sequence must exist there.
        /// </summary>
        [AutoIncrement, Sequence("SEQ_AUTO_BEZIEHUNG"), PrimaryKey]
        public int id { get; set; } //not nullable

        public string TYP1 { get; set; }
        public int? NR1 { get; set; }
        public string TYP2 { get; set; }
        public int? NR2 { get; set; }
        public int? BEZID { get; set; }
        public DateTime? GUELTIG_VON { get; set; }
        public DateTime? GUELTIG_BIS { get; set; }
        public string MASTER { get; set; }
        public string ABGLEICH { get; set; }
        public string BEMERKUNG { get; set; }
        public int? PRIO1 { get; set; }
        public int? PRIO2 { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string vorschlag { get; set; }
    }
}
