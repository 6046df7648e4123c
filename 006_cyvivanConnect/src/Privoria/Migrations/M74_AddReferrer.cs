/*
 * Adds a nullable Unicode Referrer column of up to 25 characters to ITEM_ORDERS; Down removes it.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(74, "Add referrer field to order.")]
    public class M74_AddReferrer : Migration
    {
        public override void Up()
        {
            // AsString maps to a Unicode type, unlike the AsAnsiString used for the other text
            // columns in these migrations.
            Alter.Table("ITEM_ORDERS")
                .AddColumn("Referrer").AsString(25).Nullable();
        }
        public override void Down()
        {
            Delete.Column("Referrer").FromTable("ITEM_ORDERS");
        }
    }
}
