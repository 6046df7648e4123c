/*
 * Adds a nullable boolean ALLOW_RETRIALS column to ITEM_JOBS_GENERIC and drops it on rollback.
 * Each direction checks the live schema first, so it is skipped when the column is already as
 * wanted.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M92_AddGenericSqlMessageAllowRetrialBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_JOBS_GENERIC").Column("ALLOW_RETRIALS").Exists())
                Alter.Table("ITEM_JOBS_GENERIC").AddColumn("ALLOW_RETRIALS").AsBoolean().Nullable();
        }

        public override void Down()
        {
            if (Schema.Table("ITEM_JOBS_GENERIC").Column("ALLOW_RETRIALS").Exists())
                Delete.Column("ALLOW_RETRIALS").FromTable("ITEM_JOBS_GENERIC");
        }
    }
}
