/*
 * Maps HLKOMMUNIKATION rows with a caller-assigned int ID and a nullable Sort. ERSTELLTAM and
 * ERSTELLTVON are redirected by Alias to the erfasstam and erfasstvon columns.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.FluentValidation;

namespace cyvivan.Connect.Privoria.Entities
{
    public class HLKOMMUNIKATION : IHasCreatedDate, IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string Bezeichner { get; set; }
        public string Art { get; set; }
        public string Druck { get; set; }
        public string Vorschlag { get; set; }
        public int? Sort { get; set; }

        public DateTime? BEARBDATUM { get; set; }

        public string BEARBEITER { get; set; }

        /// <summary>
        /// Without this alias, OrmLite would look for a column named ERSTELLTAM.
        /// </summary>
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }

        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
    }
}
