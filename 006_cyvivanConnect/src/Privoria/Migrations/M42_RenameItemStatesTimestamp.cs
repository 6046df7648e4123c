/*
 * Renames ITEM_STATES.timestamp to last_modified_at on every database. Down renames it back, so
 * both directions leave the column data unchanged.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(42, "RenameItemStatesTimestamp.")]
    public class M42_RenameItemStatesTimestamp : Migration
    {

        public override void Up()
        {
            Rename.Column("timestamp").OnTable("ITEM_STATES").To("last_modified_at");
        }

        public override void Down()
        {
            Rename.Column("last_modified_at").OnTable("ITEM_STATES").To("timestamp");
        }
    }
}
