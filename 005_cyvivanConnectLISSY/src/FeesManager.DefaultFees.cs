using System.Collections.Generic;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public partial class FeesManager
    {
        /// <summary>
        /// The default fees of a fee group: the active, not neutral revenue types (ERTRAG) marked
        /// as default (ERTRAG_VOR = J) of the group or of the group "Allgemein", which applies to
        /// every course. They are not yet fee lines of a course (no id, no course).
        /// </summary>
        private List<Ertrag2KursDetails> GetDefaultCourseFees(IOrmLiteDbContext db, string ertragsgruppe)
        {
            return db.Connection.Select<Ertrag2KursDetails>(
                "select ERTRAG.* from ERTRAG where ERTRAG.ERTRAG_VOR = 'J' and (ERTRAG.ERTRAG_VORTYP = @gruppe or ERTRAG.ERTRAG_VORTYP = 'Allgemein') " +
                "and isnull(ERTRAG.ERTRAG_AKTIV, 'J') <> 'N' and isnull(ERTRAG.ertrag_neutral, 'N') <> 'J'",
                new { gruppe = ertragsgruppe ?? "Allgemein" });
        }
    }
}
