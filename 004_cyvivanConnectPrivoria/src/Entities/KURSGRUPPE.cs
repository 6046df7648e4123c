/*
 * Maps KURSGRUPPE rows whose ID comes from SEQ_AUTO_KURSGRUPPE on insert. The class satisfies
 * IHasModifiedDate through its public BEARBDATUM and BEARBEITER properties.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KURSGRUPPE : IHasModifiedDate
    {
        [AutoIncrement]
        [Sequence(Name = "SEQ_AUTO_KURSGRUPPE")]
        [PrimaryKey]
        public int ID { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string BEARBEITER { get; set; }
        public string HAUPTKURS { get; set; }
        public string UNTERKURS { get; set; }
        public string STANDARD { get; set; }
    }
}
