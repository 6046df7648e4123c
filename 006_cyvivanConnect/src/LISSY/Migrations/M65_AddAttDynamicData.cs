/*
 * Adds a nullable DynamicData column of maximum string length to ITEM_ATTS; rolling back removes
 * the column and its contents.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(65, "Add att dynamic data")]
    public class M65_AddAttDynamicData: Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ATTS").AddColumn("DynamicData").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("DynamicData").FromTable("ITEM_ATTS");
        }
    }
}
