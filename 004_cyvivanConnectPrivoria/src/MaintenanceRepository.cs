/*
 * Maintains the database: resets test data for the database in use, repairs login contact records,
 * clears expired confirmation data and reads the schema version. CleanUpDatabase works in a fixed
 * order, first for participant logins (type T) and then for lecturer logins (type D). It deletes
 * logins without an owner, deletes contact rows that no login points to, then creates missing
 * contact rows for the remaining logins and links them back. Each reported count is the number of
 * rows that step affected or created.
 */
using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Data;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.Privoria.Entities;

namespace cyvivan.Connect.Privoria
{
    public class MaintenanceRepository : IMaintenanceRepository
    {
        public void ResetTestData(IOrmLiteDbContext dbContext)
        {
            // Any database that is not Oracle is reset as SQL Server.
            if (dbContext.IsOracle())
            {
                dbContext.ResetOracleDb();
            }
            else
            {
                dbContext.ResetMssqlDb();
            }
        }

        public CleanUpDatabaseResponse CleanUpDatabase(IOrmLiteDbContext dbContext)
        {
            var response = new CleanUpDatabaseResponse();

            // Orphan logins are deleted before orphan contacts, so contact rows of the logins
            // removed here are caught by the next delete.
            response.RemovedLogins = dbContext.Connection.ExecuteNonQuery("delete from WEB_WBLOGINS where not exists" +
                " (select * from TEILNEHM t where t.NR=WEB_WBLOGINS.TNR)");

            response.RemovedContactEntries = dbContext.Connection.ExecuteNonQuery("delete from KOMMUNIKATION where" +
                " BEZEICHNER='Web-Login' and TYP='T' and not exists (select * from WEB_WBLOGINS w where w.ITEM_KOMM_ID=KOMMUNIKATION.ID)");

            var createdContactEntries = 0;

            foreach (var loginEntry in dbContext.Connection.Select<WEB_WBLOGINS>("select *" +
                " from WEB_WBLOGINS w where not exists" +
                " (select * from KOMMUNIKATION k where k.ID=w.ITEM_KOMM_ID)"))
            {
                // Logins without a tnr, or with a blank login, are left unlinked and not counted.
                if (loginEntry.tnr != null && !string.IsNullOrWhiteSpace(loginEntry.login))
                {
                    var nr = loginEntry.tnr.Value.ToString();
                    var comm = CreateMissingCommunicationEntry(dbContext, nr, "T", loginEntry.login);
                    loginEntry.item_komm_id = comm.ID;
                    // Writing the new contact id back means a later run no longer selects this
                    // login.
                    dbContext.Connection.Update(loginEntry);
                    createdContactEntries++;
                }
            }

            response.CreatedContactEntries = createdContactEntries;
            

            // A lecturer login is deleted only when it matches neither a lecturer nor a branch.
            response.RemovedLecturerLogins = dbContext.Connection.ExecuteNonQuery("delete from ITEM_LOGINS_INTERNAL where" +
                " not exists (select d.NR from DOZENTEN d where D.NR=ITEM_LOGINS_INTERNAL.LECTURER_ID) and not exists" +
                " (select b.ID from BENUTZER b where b.ID = ITEM_LOGINS_INTERNAL.BRANCH_ID)");

            response.RemovedLecturerContactEntries = dbContext.Connection.ExecuteNonQuery("delete from KOMMUNIKATION where" +
                " BEZEICHNER='Web-Login' and TYP='D' and not exists (select * from ITEM_LOGINS_INTERNAL w where w.LECTURER_KOMM_ID=KOMMUNIKATION.ID)");
            
            var createdLecturerContactEntries = 0;

            // Only logins with LECTURER_KOMM_ID above zero are repaired; logins with zero or a
            // negative value are not selected.
            foreach (var loginEntry in dbContext.Connection.Select<ITEM_LOGINS_INTERNAL>("select *" +
                " from ITEM_LOGINS_INTERNAL w where LECTURER_KOMM_ID>0 and not exists" +
                " (select * from KOMMUNIKATION k where k.ID=w.LECTURER_KOMM_ID)"))
            {
                if (loginEntry.LecturerId != null && !string.IsNullOrWhiteSpace(loginEntry.Login))
                {
                    var nr = loginEntry.LecturerId.Value.ToString();
                    var comm = CreateMissingCommunicationEntry(dbContext, nr, "D", loginEntry.Login);
                    loginEntry.LecturerKommmId = comm.ID;
                    dbContext.Connection.Update(loginEntry);
                    createdLecturerContactEntries++;
                }
            }

            response.CreatedLecturerContactEntries = createdLecturerContactEntries;

            // Expired confirmations keep their rows and only lose DATA_CONTEXT. The two statements
            // differ only in the date function and identifier quoting.
            if (dbContext.IsOracle())
            {
                response.RemovedDoiEntries = dbContext.Connection.ExecuteNonQuery("update ITEM_CONFIRMATIONS" +
                    " set DATA_CONTEXT=null where EXPIRES_AT < sysdate and DATA_CONTEXT is not null");
            }
            else
            {
                response.RemovedDoiEntries = dbContext.Connection.ExecuteNonQuery("update [ITEM_CONFIRMATIONS]" +
                    " set [DATA_CONTEXT]=null where [EXPIRES_AT] < getdate() and [DATA_CONTEXT] is not null");
            }

            return response;
        }

        private static KOMMUNIKATION CreateMissingCommunicationEntry(IOrmLiteDbContext dbContext, string nr, string typ, string username)
        {
            // The new entry sorts after the person's existing entries of that type; for example,
            // with 2 present, Sort becomes 3.
            var sort = StringHelper.ToInt(dbContext.Connection.Count<KOMMUNIKATION>(x => x.NR == nr && x.Typ == typ));

            // The ID comes from GetNextId before the insert, so the returned object already holds
            // the ID the caller links to.
            var comm = new KOMMUNIKATION
            {
                ID = dbContext.GetNextId<KOMMUNIKATION>(),
                NR = nr,
                Typ = typ,
                Bezeichner = "Web-Login",
                Art = username.ToWebLoginArt(),
                Druck = "",
                Export = string.Empty,
                Sort = sort + 1,
                wert_ziffern = string.Empty,
                Wert = username.Truncate(100, false)
            };

            dbContext.Connection.Insert(comm, true);
            return comm;
        }

        public string GetDbVersion(IOrmLiteDbContext dbContext, bool checkMinVersion = false)
        {
            // Reads the version text of the change row with the highest id.
            var version = dbContext.Connection.Single<string>("select " +
                "version from SQLAenderungen order by id desc ");

            if (!version.IsNullOrEmpty())
            {
                // A trailing dot is removed so Version.Parse can read the text; for example,
                // "1.2.3." becomes "1.2.3".
                version = version.EndsWith(".") ? version.Substring(0, version.Length - 1) : version;

                // The check runs only when checkMinVersion is true. An older schema throws
                // NotSupportedException, and text that is not a dotted number makes Version.Parse
                // throw instead. A null or empty version skips the check and is returned
                // unchanged.
                if (checkMinVersion && Version.Parse(version) < new Version(4, 20, 77, 13))
                {                    
                    throw new NotSupportedException(Localization.Configuration.InvalidDbVersion.Fmt(version, "4.20.77.13"));
                }
            }

            return version;
        }
    }
}
