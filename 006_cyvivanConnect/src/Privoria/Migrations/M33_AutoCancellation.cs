/*
 * Migration 33 adds a non-null Cancel flag, false for existing rows, to ITEM_RESERVATIONS and
 * indexes OrderId; Down drops the Cancel column.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(33, "Add auto cancellation")]
    public class M33_AutoCancellation : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_RESERVATIONS").AddColumn("Cancel").AsBoolean().NotNullable().WithDefaultValue(false);
            // An index on OrderId lets reservations be looked up by order without a full table
            // scan.
            Create.Index("IX_ITEM_RESERVATIONS_ORDERID").OnTable("ITEM_RESERVATIONS").OnColumn("OrderId");
        }

        public override void Down()
        {
            Delete.Column("Cancel").FromTable("ITEM_RESERVATIONS");
        }
    }
}
