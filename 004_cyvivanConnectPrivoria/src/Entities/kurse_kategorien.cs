/*
 * Maps rows that pair a string knr with a nullable kategorie_id. The id is marked AutoIncrement
 * and uses the sequence SEQ_AUTO_kurse_kategorien.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class kurse_kategorien
    {
        [AutoIncrement]
        [PrimaryKey]
        [Sequence("SEQ_AUTO_kurse_kategorien")]
        public int id { get; set; } = 0;
        public string knr { get; set; } = null;
        public int? kategorie_id { get; set; } = null;
        public string freigabeprogheft { get; set; } = null;
    }
}
