/*
 * Add internal order note
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(50, "Add internal note")]
    public class M50_AddInternalNote: Migration
    {
        public override void Up()
        {
            // Nullable so existing orders need no note; text is capped at 8000 characters.
            Alter.Table("ITEM_ORDERS")
                 .AddColumn("InternalNote").AsString(8000).Nullable();
        }

        public override void Down()
        {
            // Dropping the column discards every stored note.
            Delete.Column("InternalNote").FromTable("ITEM_ORDERS");
        }
    }
}
