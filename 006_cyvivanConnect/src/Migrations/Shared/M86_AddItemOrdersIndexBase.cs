/*
 * Creates an ascending two-column index on ITEM_ORDERS, WS_InstanceId first, then OrderDate, and
 * removes it on rollback. Each direction checks for the index first, so it can run whether or not
 * the index is already there.
 */
using FluentMigrator;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M86_AddItemOrdersIndexBase : Migration
    {
        private const string IndexName = "IX_ITEMORDERS_ORDERDATE";

        public override void Up()
        {
            if (!Schema.Table("ITEM_ORDERS").Index(IndexName).Exists())
            {
                // Column order sets the index's key order: rows are sorted by WS_InstanceId, then
                // by OrderDate within each instance.
                Create.Index(IndexName)
                    .OnTable("ITEM_ORDERS")
                    .OnColumn("WS_InstanceId")
                    .Ascending()
                    .OnColumn("OrderDate")
                    .Ascending();
            }
        }

        public override void Down()
        {
            if (Schema.Table("ITEM_ORDERS").Index(IndexName).Exists())
            {
                Delete.Index(IndexName)
                    .OnTable("ITEM_ORDERS");
            }
        }
    }
}
