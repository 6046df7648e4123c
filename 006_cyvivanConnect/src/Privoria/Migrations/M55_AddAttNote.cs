/*
 * Adds a nullable NOTE column of maximum string length to ITEM_ATTS on every database. Down drops
 * the column together with its contents.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(55, "M55 AddAttNote.")]
    public class M55_AddAttNote : Migration
    {

        public override void Up()
        {
            Alter.Table("ITEM_ATTS")
                    .AddColumn("NOTE").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("NOTE").FromTable("ITEM_ATTS");

        }
    }
}
