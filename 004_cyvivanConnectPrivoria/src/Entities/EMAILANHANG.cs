/*
 * Maps the lowercase columns id, filepath and emailid to PascalCase properties through Alias.
 * Where sequences are used, id comes from SEQ_AUTO_EMAILANHANG.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class emailanhang
    {
        [AutoIncrement, Sequence("SEQ_AUTO_EMAILANHANG"), PrimaryKey]
        [Alias("id")]
        public int Id { get; set; } //not nullable

        [Alias("filepath")]
        public string FilePath { get; set; }
        [Alias("emailid")]
        public int? EmailId { get; set; }
    }
}
