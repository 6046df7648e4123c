/*
 * Maps KOMMUNIKATION rows keyed by a caller-assigned int ID and with a required NR, and formats a
 * row as a one-line string.
 */
using ServiceStack.DataAnnotations;
using ServiceStack;
using ServiceStack.Text;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KOMMUNIKATION
    {
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        [Required]
        public string NR { get; set; }
        public string Typ { get; set; }
        public string Bezeichner { get; set; }
        public string Wert { get; set; }
        public string Art { get; set; }
        public string Druck { get; set; }
        public string Export { get; set; }
        public int? Sort { get; set; }

        public string wert_ziffern { get; set; }

        public override string ToString()
        {
            // Fmt fills the placeholders by position, so ID comes first. For example, ID 7, Typ
            // "T", Bezeichner "B", Wert "W" gives "7-T-B: W", and a null Typ gives "7--B: W".
            return "{3}-{0}-{1}: {2}".Fmt(Typ, Bezeichner, Wert, ID);
        }
    }
}
