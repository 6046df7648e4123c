/*
 * Creates the ITEM_JOBS_PUSH table once, with an Oracle-only sequence and an index on
 * DataContextId. Down changes nothing.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(99, "Add Table to send push notification asynchronously")]
    public class M99_AddPushNotificationJobTableBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_JOBS_PUSH").Exists())
            {
                // Unlike the tables from migration 96, the key Id is Int32 and the column names
                // are mixed case. The text columns are Unicode strings except BatchId, which is
                // ANSI. Success is the only NOT NULL column besides Id, so every insert must
                // supply it.
                var createTable = new TableBuilder((root, options) => root.Create.Table("ITEM_JOBS_PUSH")
                    .WithColumn("Id").AsInt32().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                    .WithColumn("TemplateName").AsString(255).Nullable()
                    .WithColumn("CultureName").AsString(5).Nullable()
                    .WithColumn("DataContextType").AsString(250).Nullable()
                    .WithColumn("DataContext").AsString(int.MaxValue).Nullable()
                    .WithColumn("DataContextId").AsInt64().Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().NotNullable()
                    .WithColumn("Status").AsString().Nullable()
                    .WithColumn("BatchId").AsAnsiString(50).Nullable());

                CreateTable("sqlserver", createTable);
                CreateTable("oracle", createTable);

                IfDatabase("oracle")
                    .Create.Sequence("ITEM_JOBS_PUSH_ID_GEN");

                // The index check is nested inside the table check, so on a rerun where the table
                // already exists the index is never examined.
                if (!Schema.Table("ITEM_JOBS_PUSH").Index("IX_ITEMJOBSPUSH_DTXID").Exists())
                {
                    Create.Index("IX_ITEMJOBSPUSH_DTXID").OnTable("ITEM_JOBS_PUSH").OnColumn("DataContextId");
                }
            }
        }

        public override void Down()
        {
            // no down..
        }
    }
}
