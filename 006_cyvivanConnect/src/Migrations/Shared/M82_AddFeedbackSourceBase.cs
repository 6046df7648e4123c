/*
 * Adds two nullable columns to ITEM_FEEDBACK_RESPS, a 250-character SOURCE string and a 64-bit
 * MESSAGE_ID, and drops both again on rollback.
 */
using FluentMigrator;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M82_AddFeedbackSourceBase : Migration
    {
        public override void Up()
        {
            // Both columns are nullable, so existing rows need no default value.
            Alter.Table("ITEM_FEEDBACK_RESPS")
                .AddColumn("SOURCE")
                .AsString(250)
                .Nullable();

            Alter.Table("ITEM_FEEDBACK_RESPS")
                .AddColumn("MESSAGE_ID")
                .AsInt64()
                .Nullable();
        }

        public override void Down()
        {
            Delete.Column("SOURCE").FromTable("ITEM_FEEDBACK_RESPS");
            Delete.Column("MESSAGE_ID").FromTable("ITEM_FEEDBACK_RESPS");
        }
    }
}
