/*
 * Deletes web_logins rows whose sid matches no ADRESSEN_ID. Down is empty, so the deleted rows
 * stay gone after a rollback.
 */
using System.Linq;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(18, "Remove corrupted web login records.")]
    public class M18_CleanupWeblogins : Migration
    {

        public override void Up()
        {
            // Rows with a NULL sid survive, because NOT IN compares NULL as unknown.
            Execute.Sql("delete from web_logins where sid not in (select ADRESSEN_ID from ADRESSEN)");
        }

        public override void Down()
        {
        }
    }
}
