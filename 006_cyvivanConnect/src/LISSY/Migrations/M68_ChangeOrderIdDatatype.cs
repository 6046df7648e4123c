/*
 * Changes OrderId on ITEM_ORDERS and ITEM_RESERVATIONS to a nullable non-Unicode string of length
 * 50 at version 68, and Down turns both back into nullable GUID columns. For each table the steps
 * run in a fixed order: drop the OrderId index, alter the column, then recreate the index.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations {

    [Migration(68, "Change datatype of OrderId columns")]
    public class M68_ChangeOrderIdDatatype : Migration {

        public override void Up() {

            // The index is dropped before the type change because SQL Server rejects altering a
            // column that an index depends on; the existence check lets Up run even when the index
            // is absent.
            if (Schema.Table("ITEM_ORDERS").Index("IX_ITEM_ORDERS_ORDERID").Exists())
                Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");
            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsAnsiString(50).Nullable();
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS")
                .OnColumn("OrderId").Ascending();

            if (Schema.Table("ITEM_RESERVATIONS").Index("IX_ITEM_RESERVATIONS_ORDERID").Exists())
                Delete.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS");
            Alter.Table("ITEM_RESERVATIONS").AlterColumn("OrderId").AsAnsiString(50).Nullable();
            Create.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS")
                .OnColumn("OrderId").Ascending();
        }

        public override void Down() {

            // Reverting to GUID needs every stored OrderId to be null or valid GUID text, or the
            // conversion fails.
            Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");
            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsGuid().Nullable();
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS")
                .OnColumn("OrderId").Ascending();

            Delete.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS");
            Alter.Table("ITEM_RESERVATIONS").AlterColumn("OrderId").AsGuid().Nullable();
            Create.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS")
                .OnColumn("OrderId").Ascending();
        }
    }
}
