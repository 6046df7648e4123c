/*
 * Maps a table whose int key id is marked AutoIncrement, with Sequence naming SEQ_AUTO_kategorien
 * for it. Each row has a name, an optional vaterid, a knrVon/knrBis pair, type, position,
 * description, mandant and flags. There are no initializers, so id starts at 0 and the rest at
 * null.
 */
using System;

using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    public class kategorien
    {
        [AutoIncrement]
        [PrimaryKey]
        [Sequence("SEQ_AUTO_kategorien")]
        public Int32 id { get; set; }

        public string bezeichnung { get; set; }

        /// <summary>
        /// vaterid is a nullable int with no foreign-key attribute, so the mapping does not reject
        /// a null or unmatched value.
        /// </summary>
        public Int32? vaterid { get; set; }

        public string knrVon { get; set; }

        public string knrBis { get; set; }

        public string KategorieTyp { get; set; }

        public Int32? Position { get; set; }

        public string Beschreibung { get; set; }

        public string AllgKnr { get; set; }

        public string BuchKnr { get; set; }

        public Int32? anmartenflag { get; set; }

        public Int32? mandant { get; set; }

        public string sperreweb { get; set; }

        public string freigabeprogheft { get; set; }
    }
}
