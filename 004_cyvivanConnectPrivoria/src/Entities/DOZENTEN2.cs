/*
 * Maps DOZENTEN2 rows for OrmLite in a sealed class keyed by NR, with nullable DSE_ columns and
 * VHSCLOUD_ strings.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public sealed class DOZENTEN2
    {
        /// <summary>
        /// There is no AutoIncrement, so NR must be set before an insert; if it is left unset, it
        /// is written as 0.
        /// </summary>
        [Required, PrimaryKey]
        public int NR { get; set; } //not nullable

        /// <summary>
        /// This is a nullable double, so NULL reads as null and not as 0.
        /// </summary>
        public double? DEPUTAT_ZUSATZ { get; set; }
        public string BEAMERVORHANDEN { get; set; }
        public string ARBEIT { get; set; }
        public string VHSCLOUD_SPERRE { get; set; }
        public string VHSCLOUD_EMAIL { get; set; }
        public DateTime? DSE_UNTERSCHRIEBEN_DATUM { get; set; }
        public string DSE_UNTERSCHRIEBEN_BEARBEITER { get; set; }
        public string DSE_UNTERSCHRIEBEN_WEG { get; set; }
        public DateTime? DSE_WIDERRUFEN_DATUM { get; set; }
        public string DSE_WIDERRUFEN_BEARBEITER { get; set; }
        public string DSE_WIDERRUFEN_WEG { get; set; }
    }
}
