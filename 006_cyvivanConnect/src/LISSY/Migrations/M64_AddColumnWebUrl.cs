/*
 * Adds a nullable URL column of up to 512 characters to ITEM_WEB_CHANGES, and drops it again on
 * rollback.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(64, "Add coulmn url in item_web_changes")]
    public class M64_AddColumnWebUrl : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_WEB_CHANGES").AddColumn("URL").AsString(512).Nullable();
        }

        public override void Down()
        {
            Delete.Column("URL").FromTable("ITEM_WEB_CHANGES");
        }
    }
}
