/*
 * Maps GESCHL rows keyed by a caller-assigned int ID, with four string columns per row.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class GESCHL
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string KURZ { get; set; }
        public string LANG { get; set; }
        public string KURZANREDE { get; set; }
        public string ANREDE { get; set; }
    }
}
