/*
 * Appends one HISTORIE row for the given SID, stamped with the local DateTime.Now.
 */
using ServiceStack.OrmLite;
using System;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class HistorieExtensions
    {
        public static void AddHistorie(this IOrmLiteDbContext db, int sid, string typ, string header, string message, int art = 0)
        {
            // The id returned here is discarded; the row receives the id from the second GetNextId
            // call.
            db.GetNextId();

            var historie = new HISTORIE
            {
                Id = db.GetNextId(),
                SID = sid,
                DATUM = DateTime.Now,
                TYP = typ,
                TITEL = header,
                TEXT = message,
                ART = art
            };

            db.Insert(historie);
        }
    }
}
