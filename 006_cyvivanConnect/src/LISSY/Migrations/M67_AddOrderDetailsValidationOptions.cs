/*
 * Adds a nullable non-Unicode ValidationOptions column of up to 30 characters to
 * ITEM_ORDERDETAILS; rollback deletes it along with any stored values.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(67, "Add column VALIDATION_OPTIONS to ITEM_ORDERDETAILS")]
    public class M67_AddOrderDetailsValidationOptions : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERDETAILS").AddColumn("ValidationOptions").AsAnsiString(30).Nullable();
        }

        public override void Down()
        {
            Delete.Column("ValidationOptions").FromTable("ITEM_ORDERDETAILS");
        }
    }
}
