using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyPlugin
    {
        /// <summary>
        /// Prepares the database for the cooperation portal (v2g): courses taken over from partners
        /// are filed under the internal category "cyvivanKOOP" (meta "__internal__vhskoop"), shown
        /// in the course mask (MSK 7). Safe to repeat.
        /// </summary>
        private static void SetupCoopPortal(IOrmLiteDbContext db)
        {
            if (db.Connection.Exists<KAT>(k => k.meta == "__internal__vhskoop"))
                return;

            var kat = new KAT
            {
                Id = db.GetNextId(1),
                MAIN_ID = 0,
                TITEL = "cyvivanKOOP",
                AKTIV = "J",
                ORDER = 1,
                meta = "__internal__vhskoop",
                freigabe = "N",
                ROWID = Guid.NewGuid()
            };
            db.Connection.Insert(kat);
            db.Connection.Insert(new KAT2MSK { KAT_ID = kat.Id, MSK_ID = Constants.Mask.KURS });
            s_log.Info("Kategorie für Kooperationskurse (cyvivanKOOP) angelegt.");
        }
    }
}
