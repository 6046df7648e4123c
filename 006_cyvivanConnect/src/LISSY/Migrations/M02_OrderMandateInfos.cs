/*
 * FluentMigrator migration 2: adds two nullable 30-character text columns to ITEM_ORDERS and
 * removes them again on rollback.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(2, "Add mandate information to ITEM_ORDERS")]
    public class M02_OrderMandateInfos : Migration {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("MandateCreated").AsString(30).Nullable()
                .AddColumn("MandateRequested").AsString(30).Nullable();
        }

        public override void Down()
        {
            // Rolling back discards any values already stored in both columns.
            Delete.Column("MandateCreated").Column("MandateRequested").FromTable("ITEM_ORDERS");
        }
    }
}
