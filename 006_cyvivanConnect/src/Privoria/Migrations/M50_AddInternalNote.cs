/*
 * Adds a nullable InternalNote column of up to 8000 characters to ITEM_ORDERS on every database.
 * Down drops the column and discards any stored notes.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(50, "Add internal note")]
    public class M50_AddInternalNote : Migration
    {

        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                    .AddColumn("InternalNote").AsString(8000).Nullable();
        }

        public override void Down()
        {
            Delete.Column("InternalNote").FromTable("ITEM_ORDERS");
                    
        }
    }
}
