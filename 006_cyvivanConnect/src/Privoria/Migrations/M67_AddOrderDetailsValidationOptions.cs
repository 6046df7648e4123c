/*
 * Adds a nullable ANSI column of up to 30 characters, ValidationOptions, to ITEM_ORDERDETAILS;
 * Down drops it again.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(67, "Add column VALIDATION_OPTIONS to ITEM_ORDERDETAILS")]
    public class M67_AddOrderDetailsValidationOptions : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("ValidationOptions").AsAnsiString(30).Nullable();
        }

        public override void Down()
        {
            // Dropping the column also discards any values stored in it.
            Delete.Column("ValidationOptions").FromTable("ITEM_ORDERDETAILS");
        }
    }
}
