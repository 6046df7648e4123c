/*
 * Maps the BENUTZER table for OrmLite with a caller-set integer ID as key and six nullable string
 * columns.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class BENUTZER
    {
        [Required, PrimaryKey]
        public int ID { get; set; } //not nullable

        public string KENNUNG { get; set; }
        public string NAME { get; set; }
        public string VORNAME { get; set; }
        public string EMAIL { get; set; }
        public string Inaktiv { get; set; }
        public string webnichtuebersicht { get; set; }
    }
}
