/*
 * Maps the ALTERSKL table for OrmLite with a caller-set ID; VON and BIS are nullable 16-bit
 * integers.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class ALTERSKL
    {
        [Required, PrimaryKey]
        public int ID { get; set; } //not nullable

        public int? KENNZ { get; set; }
        public string TEXT { get; set; }
        public short? VON { get; set; }
        public short? BIS { get; set; }
    }
}
