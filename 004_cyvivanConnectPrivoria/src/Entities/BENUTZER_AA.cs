/*
 * Maps BENUTZER_AA for OrmLite with a caller-set ID and nullable editor and DSE_ columns. It
 * implements IHasModifiedDate but not IHasCreatedDate.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class BENUTZER_AA : IHasModifiedDate
    {
        /// <summary>
        /// No value is generated here, so every insert must carry an ID chosen elsewhere.
        /// </summary>
        [Required, PrimaryKey]
        public int ID { get; set; } //not nullable

        public DateTime? BEARBDATUM { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? DSE_UNTERSCHRIEBEN_DATUM { get; set; }
        public string DSE_UNTERSCHRIEBEN_BEARBEITER { get; set; }
        public string DSE_UNTERSCHRIEBEN_WEG { get; set; }
        public DateTime? DSE_WIDERRUFEN_DATUM { get; set; }
        public string DSE_WIDERRUFEN_BEARBEITER { get; set; }
        public string DSE_WIDERRUFEN_WEG { get; set; }
    }
}
