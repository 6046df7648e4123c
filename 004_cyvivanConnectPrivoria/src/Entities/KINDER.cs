/*
 * Maps KINDER rows, exposing the ID column as Id for IHasId<int>.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KINDER : IHasId<int>
    {
        /// <summary>
        /// The property named Id is OrmLite's key by convention even without [PrimaryKey], and
        /// Alias keeps it stored in the ID column. The key is not generated, so a caller must set
        /// it.
        /// </summary>
        [Alias("ID")]
        [Required]
        public int Id { get; set; }
        public string KNR { get; set; }
        public int? TNR { get; set; }
        public int? ANM_LFDNR { get; set; }
        public DateTime? GEBDAT { get; set; }
        public string VORNAME { get; set; }
        public string NAME { get; set; }
        public string TEXT { get; set; }
        public string Ausschluss { get; set; }
        public string wohnort { get; set; }
        public DateTime? eintrittsdatum { get; set; }
    }
}
