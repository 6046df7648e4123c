/*
 * Changes OrderId in ITEM_ORDERS and ITEM_RESERVATIONS to ANSI text of up to 50 characters, and
 * rebuilds each table's OrderId index around the type change. Down turns both columns back into
 * nullable GUID columns.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(68, "Change datatype of OrderId columns")]
    public class M68_ChangeOrderIdDatatype : Migration
    {

        public override void Up()
        {
            // The index is dropped first because SQL Server, among other databases, refuses to
            // change the type of a column that an index covers. The existence check lets Up run
            // even when the index was never created.
            if (Schema.Table("ITEM_ORDERS").Index("IX_ITEM_ORDERS_ORDERID").Exists())
            {
                Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");
            }

            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsAnsiString(50);
            // Up always ends by creating this index, so the unconditional deletes in Down find an
            // index to remove.
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS").OnColumn("OrderId").Ascending();

            if (Schema.Table("ITEM_RESERVATIONS").Index("IX_ITEM_RESERVATIONS_ORDERID").Exists())
            {
                Delete.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS");
            }

            // The reservations table goes through the same drop, alter and recreate sequence as
            // ITEM_ORDERS.
            Alter.Table("ITEM_RESERVATIONS").AlterColumn("OrderId").AsAnsiString(50);
            Create.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS").OnColumn("OrderId").Ascending();
        }

        public override void Down()
        {
            Delete.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS");

            // Converting back to GUID only succeeds if every stored OrderId is GUID text. For
            // example, a value such as "A-1001" would make the alteration fail.
            Alter.Table("ITEM_ORDERS").AlterColumn("OrderId").AsGuid().Nullable();
            Create.Index("IX_ITEM_ORDERS_ORDERID").OnTable("ITEM_ORDERS").OnColumn("OrderId").Ascending();

            Delete.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS");

            Alter.Table("ITEM_RESERVATIONS").AlterColumn("OrderId").AsGuid().Nullable();
            Create.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS").OnColumn("OrderId").Ascending();
        }
    }
}
