/*
 * Maps HLBEZIEHUNG rows with a caller-assigned int id. The ERSTELLTAM and ERSTELLTVON properties
 * are stored through Alias in the erfasstam and erfasstvon columns.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class HLBEZIEHUNG : IHasCreatedDate, IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int id { get; set; }
        public string bez1 { get; set; }
        public string bez2 { get; set; }
        public int? art { get; set; }

        public string BEARBEITER { get; set; }

        public DateTime? BEARBDATUM { get; set; }

        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }

        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
    }
}
