/*
 * Adds two nullable payment columns to ITEM_ORDERS: a status of up to 25 characters and an error
 * text sized with int.MaxValue. Down drops both columns again.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(17, "Add field required for epayment.")]
    public class M17_Epayment : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("PaymentStatus").AsString(25).Nullable()
                .AddColumn("PaymentErrors").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("PaymentStatus")
                .Column("PaymentErrors")
                .FromTable("ITEM_ORDERS");
        }
    }
}
