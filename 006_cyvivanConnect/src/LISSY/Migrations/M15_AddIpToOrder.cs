/*
 * Adds a nullable IPv4 column of up to 15 characters to ITEM_ORDERS, which fits the longest dotted
 * form, 255.255.255.255. Down drops the column.
 */
using System;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(15, "Add IPv4 to ITEM_ORDERS")]
    public class M15_AddIpToOrder : Migration
    {

        public override void Up()
        {
            Alter.Table("ITEM_ORDERS").AddColumn("IPv4").AsString(15).Nullable();
        }

        public override void Down()
        {
            Delete.Column("IPv4").FromTable("ITEM_ORDERS");
        }
    }
}
