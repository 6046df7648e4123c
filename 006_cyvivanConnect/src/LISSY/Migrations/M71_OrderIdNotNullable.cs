/*
 * Migration 71 makes ITEM_ORDERS.OrderId a required ANSI string of up to 50 characters, rebuilding
 * its ascending index around the change; Down restores nullability the same way.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(71, "Make orderId not nullable (consistency)")]
    public class M71_OrderIdNotNullable : Migration
    {
        public override void Up()
        {
            // The index is dropped before the alter and recreated after it, because some
            // databases, SQL Server among them, reject altering an indexed column.
            if (Schema.Table("ITEM_ORDERS").Index("IX_ITEM_ORDERS_ORDERID").Exists())            
            {
                Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");
            }
            // This fails if any existing row still holds a null OrderId.
            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsAnsiString(50).NotNullable();
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS").OnColumn("OrderId").Ascending();
        }

        public override void Down()
        {
            Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");
            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsAnsiString(50).Nullable();
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS").OnColumn("OrderId").Ascending();
        }
    }
}
