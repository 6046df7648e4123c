/*
 * Maps ERMAESS rows with a caller-assigned int ID. The ERSTELLTAM and ERSTELLTVON properties are
 * stored in columns named differently from the properties.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.Model;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public class ERMAESS : IHasCreatedDate, IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public Int16? NR { get; set; }
        public string TEXT { get; set; }
        public double? PROZENTE { get; set; }
        public string KURZ { get; set; }
        public DateTime? gueltigbis { get; set; }
        public string ungueltig { get; set; }
        public int? mandant { get; set; }
        public string sperreweb { get; set; }

        public string BEARBEITER { get; set; }

        public DateTime? BEARBDATUM { get; set; }

        /// <summary>
        /// Alias maps this property to the erfasstam column, and the one below maps ERSTELLTVON to
        /// erfasstvon. Renaming a property therefore keeps its column, but changing an alias
        /// changes which column is read.
        /// </summary>
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }

        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
    }
}
