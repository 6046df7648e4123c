/*
 * Adds a Priority byte to ITEM_JOBS and a UseBulkSender flag to ITEM_JOBS_MAIL, both not null;
 * rollback drops both columns.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(60, "Add newsletter fields")]
    public class M60_AddNewsletterFields: Migration
    {
        public override void Up()
        {
            // The defaults fill existing rows, which the not-null constraint requires: existing
            // jobs get priority 1 and existing mail jobs get false (0).
            Alter.Table("ITEM_JOBS").AddColumn("Priority").AsByte().NotNullable().WithDefaultValue(1);
            Alter.Table("ITEM_JOBS_MAIL").AddColumn("UseBulkSender").AsBoolean().NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("Priority").FromTable("ITEM_JOBS");
            
            Delete.Column("UseBulkSender").FromTable("ITEM_JOBS_MAIL");
        }
    }
}
