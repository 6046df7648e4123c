/*
 * Migration 30: adds a Newsletter flag to ITEM_ORDERS, and Down drops it again.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(30, "Add newsletter field to order.")]
    public class M30_AddNewsletter : Migration
    {

        public override void Up()
        {
            // The false default fills existing order rows, which a non-null column added to a
            // populated table needs.
            Alter.Table("ITEM_ORDERS").AddColumn("Newsletter").AsBoolean().NotNullable().WithDefaultValue(false);
        }

        public override void Down()
        {
            Delete.Column("Newsletter").FromTable("ITEM_ORDERS");
        }
    }
}
