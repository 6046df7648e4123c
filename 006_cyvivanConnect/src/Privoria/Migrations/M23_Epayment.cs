/*
 * Adds a nullable UserAccount text column of length int.MaxValue to ITEM_ORDERS; Down removes the
 * column together with any stored values.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(23, "Add serialized user account to order")]
    public class M23_Epayment : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("UserAccount")
                .AsString(int.MaxValue)
                .Nullable();
        }

        public override void Down()
        {
            Delete.Column("UserAccount")
                .FromTable("ITEM_ORDERS");
        }
    }
}
