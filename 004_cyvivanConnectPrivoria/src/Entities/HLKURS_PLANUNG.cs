/*
 * Maps Hlkurs_Planung rows for OrmLite; ERSTELLTAM and ERSTELLTVON are stored in the columns
 * Erfasstam and Erfasstvon.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class Hlkurs_Planung : IHasModifiedDate, IHasCreatedDate
    {
        /// <summary>
        /// This key has PrimaryKey but no AutoIncrement, so each insert must supply its own Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Typ { get; set; }
        public string Kuerzel { get; set; }
        public string Bezeichnung { get; set; }
        public int? Sort { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        [Alias("Erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("Erfasstvon")]
        public string ERSTELLTVON { get; set; }
    }
}
