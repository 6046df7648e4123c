/*
 * Records a user action in the log tables for a LOG user found by Id or by LOG_NAME. Both lookups
 * throw NotFoundException when no user matches and then call AddLogUser. AddLogUser writes a
 * LOGUSER2 row when IsLissyNetV2012 is true and a LOGUSER row otherwise.
 */
using ServiceStack.OrmLite;
using System;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class LogUserExtensions
    {
        public static void AddLogUserById(this IOrmLiteDbContext db, LogUserAction aktion, int sid, int logId, string source = "cyvivan.Connect")
        {
            var logUser = db.Connection.Single<LOG>(x => x.Id == logId);
            if (logUser == null) throw new NotFoundException($"Benutzer (id:{logId}) konnte nicht in Datenbank gefunden werden!");

            db.AddLogUser(aktion, sid, source, logUser);
        }

        public static void AddLogUserByName(this IOrmLiteDbContext db, LogUserAction aktion, int sid, string logName = "item", string source = "cyvivan.Connect")
        {
            var logUser = db.Connection.Single<LOG>(x => x.LOG_NAME == logName);
            if (logUser == null) throw new NotFoundException($"Benutzer (logName:{logName}) konnte nicht in Datenbank gefunden werden!");

            db.AddLogUser(aktion, sid, source, logUser);
        }

        private static void AddLogUser(this IOrmLiteDbContext db, LogUserAction aktion, int sid, string source, LOG logUser)
        {
            // Guards against a null user, although both callers here have already checked for
            // null.
            if (logUser == null) throw new ArgumentNullException(nameof(logUser));

            if (db.IsLissyNetV2012())
            {
                // LOGUSER2 gets no explicit Id, while LOGUSER takes one from GetNextId. Both store
                // the source in PC and the local time in DATUM.
                var log2 = new LOGUSER2
                {
                    LOG_ID = logUser.Id,
                    AKTION = (int)aktion,
                    ROWID = Guid.NewGuid(),
                    DATUM = DateTime.Now,
                    PC = source,
                    sid = sid
                };
                db.Connection.Insert(log2);
            }
            else
            {
                var log = new LOGUSER
                {
                    Id = db.GetNextId(),
                    LOG_ID = logUser.Id,
                    AKTION = (int)aktion,
                    ROWID = Guid.NewGuid(),
                    DATUM = DateTime.Now,
                    PC = source,
                    sid = sid
                };
                db.Connection.Insert(log);
            }
        }
    }
}
