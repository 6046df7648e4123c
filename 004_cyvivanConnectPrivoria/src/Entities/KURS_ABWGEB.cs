/*
 * Maps KURS_ABWGEB rows for OrmLite. The Id property meets IHasId<int> from ServiceStack.Model, so
 * generic ServiceStack code that works by Id can handle this type.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KURS_ABWGEB : IHasId<int>, IHasModifiedDate
    {
        /// <summary>
        /// Where sequences are used, Id comes from SEQ_AUTO_KURS_ABWGEB, and AutoIncrement leaves
        /// it out of INSERT statements.
        /// </summary>
        [AutoIncrement, PrimaryKey, Sequence("SEQ_AUTO_KURS_ABWGEB")]
        public int Id { get; set; } //not nullable

        public string KNR { get; set; }
        public string BESCHREIBUNG { get; set; }
        public string FILTER { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string Info { get; set; }
        public int? Tn_Von { get; set; }
        public int? Tn_Bis { get; set; }
        public string Zusatz { get; set; }
        public string Progheftdarst { get; set; }
        public string Webdarst { get; set; }
        public int? Sort { get; set; }
        public string Ungueltig { get; set; }
    }
}
