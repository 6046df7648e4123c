/*
 * Maps the Dokumenteweb table for OrmLite; the class is sealed, so no type can derive from it.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public sealed class Dokumenteweb : IHasModifiedDate
    {
        /// <summary>
        /// Where sequences are used, Id comes from SEQ_AUTO_DOKUMENTEWEB, and AutoIncrement leaves
        /// it out of inserts.
        /// </summary>
        [Required, PrimaryKey, AutoIncrement]
        [Sequence("SEQ_AUTO_DOKUMENTEWEB")]
        public int Id { get; set; } //not nullable

        public string Knr { get; set; }
        public string Bezeichnung { get; set; }
        public string Bemerkung { get; set; }
        public string Internet { get; set; }
        [Alias("Bearbeiter")]
        public string BEARBEITER { get; set; }
        [Alias("Bearbdatum")]
        public DateTime? BEARBDATUM { get; set; }
    }
}
