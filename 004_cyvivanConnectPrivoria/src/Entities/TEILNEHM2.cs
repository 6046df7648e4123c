/*
 * Holds one table row for ServiceStack OrmLite as settable column values with no behaviour, keyed
 * by NR; being sealed, it cannot be subclassed.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public sealed class TEILNEHM2
    {
        /// <summary>
        /// Required primary key, so OrmLite uses NR to find the row on updates and deletes.
        /// </summary>
        [Required, PrimaryKey]
        public int NR { get; set; }

        /// <summary>
        /// Flags are kept as strings, so stored text passes through unchanged.
        /// </summary>
        public string INAKTIV { get; set; }
        public string HOMEOFFICE { get; set; }
        public int? ARBEITBULANDID { get; set; }
        public int? ID_HEROLD { get; set; }
        public int? ANZAHL_MITARBEITER { get; set; }
        public int? ANZAHL_LEHRLINGE { get; set; }
        public int? GROESSE_UMSATZ { get; set; }
        public string RCHG_SPLIT { get; set; }
        public string VHSCLOUD_SPERRE { get; set; }
        public string VHSCLOUD_EMAIL { get; set; }
        /// <summary>
        /// The UNTERSCHRIEBEN and WIDERRUFEN groups each pair a nullable date with BEARBEITER and
        /// WEG strings; a null date means none is stored.
        /// </summary>
        public DateTime? DSE_UNTERSCHRIEBEN_DATUM { get; set; }
        public string DSE_UNTERSCHRIEBEN_BEARBEITER { get; set; }
        public string DSE_UNTERSCHRIEBEN_WEG { get; set; }
        public DateTime? DSE_WIDERRUFEN_DATUM { get; set; }
        public string DSE_WIDERRUFEN_BEARBEITER { get; set; }
        public string DSE_WIDERRUFEN_WEG { get; set; }
    }
}
