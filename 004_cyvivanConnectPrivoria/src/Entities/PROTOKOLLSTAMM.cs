/*
 * Maps PROTOKOLLSTAMM rows for OrmLite: the string columns SATZ, TABELLE, FELD, INHALTALT,
 * INHALTNEU and others, plus an editor name and date.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class PROTOKOLLSTAMM : IHasModifiedDate
    {
        /// <summary>
        /// Where sequences are used, Id comes from SEQ_AUTO_PROTOKOLLSTAMM, and AutoIncrement keeps
        /// it out of inserts, so callers do not set it.
        /// </summary>
        [AutoIncrement, Sequence("SEQ_AUTO_PROTOKOLLSTAMM"), PrimaryKey]
        public int Id { get; set; } //not nullable

        public string SATZ { get; set; }
        public string TABELLE { get; set; }
        public string FELD { get; set; }
        public string INHALTALT { get; set; }
        public string INHALTNEU { get; set; }
        public string BESCHREIBUNG { get; set; }
        public string BEMERKUNG { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string Nr { get; set; }
    }
}
