/*
 * Enlarge item id fields from x to 50 char
 */

using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(69, "Enlarge item id fields from x to 50 char.")]
    public class M69_AlterItemIdsColumns: Migration
    {
        public override void Up()
        {
            // PersonId becomes a nullable string of up to 50 characters.
            Alter.Table("ITEM_ATTS")
                .AlterColumn("PersonId")
                .AsString(50)
                .Nullable();

            // The index on UserAccountId is dropped first so that altering the column below does
            // not run into an index built on it; the Exists check covers databases that lack it.
            if (Schema.Table("ITEM_ORDERS").Index("IX_ITEMORDERS_USERACCOUNTID").Exists())
            {
                Delete
                    .Index("IX_ITEMORDERS_USERACCOUNTID")
                    .OnTable("ITEM_ORDERS");
            }


            // Both columns become nullable strings of up to 50 characters.
            Alter.Table("ITEM_ORDERS")
                .AlterColumn("UserAccountId")
                .AsString(50)
                .Nullable()
                .AlterColumn("BillToAddressId")
                .AsString(50)
                .Nullable();

            // Rebuilds the index under the same name on the widened column.
            Create.Index("IX_ITEMORDERS_USERACCOUNTID")
                .OnTable("ITEM_ORDERS")
                .OnColumn("UserAccountId")
                .Ascending();
        }


        public override void Down()
        {
        }
    }
}
