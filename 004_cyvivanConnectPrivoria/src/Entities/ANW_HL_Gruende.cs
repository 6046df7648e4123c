/*
 * Maps rows of Anw_Hl_Gruende, the class name, for OrmLite. Id has no PrimaryKey attribute, so
 * OrmLite takes it as the key by its name.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class Anw_Hl_Gruende : IHasCreatedDate, IHasModifiedDate
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string Schluessel { get; set; }
        public string Bemerkung { get; set; }
        public int? Farbe { get; set; }
        public string Anwesend { get; set; }
        public string Entschuldigt { get; set; }
        public string Unentschuldigt { get; set; }
        [Alias("Bearbeiter")]
        public string BEARBEITER { get; set; }
        [Alias("Bearbdatum")]
        public DateTime? BEARBDATUM { get; set; }
        /// <summary>
        /// ERSTELLTVON is stored in Erfasstvon and ERSTELLTAM in Erfasstam, not in the Erstellt
        /// columns that ADRESSEN uses.
        /// </summary>
        [Alias("Erfasstvon")]
        public string ERSTELLTVON { get; set; }
        [Alias("Erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }
    }
}
