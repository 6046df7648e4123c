/*
 * Adds a nullable Attachments column to ITEM_ORDERS and removes it again on Down.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(75, "Add Attachments customfield to order.")]
    public class M75_AddAttachments : Migration
    {
        public override void Up()
        {
            // On SQL Server this length maps to an unbounded text column.
            Alter.Table("ITEM_ORDERS").AddColumn("Attachments").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("Attachments").FromTable("ITEM_ORDERS");
        }
    }
}
