/*
 * Small row entity with a required primary key ID, a KENNZ code and TEXT, plus both stamp pairs,
 * whose creation pair maps to the erfasstam and erfasstvon columns.
 */
using ServiceStack.DataAnnotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace cyvivan.Connect.Privoria.Entities
{
    public class K_ZIELGR : IHasCreatedDate
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string KENNZ { get; set; }
        public string TEXT { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
    }
}
