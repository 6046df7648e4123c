/*
 * Migration 7 adds a nullable boolean GUEST column to ITEM_ORDERS, which holds null in rows that
 * existed before; rollback drops the column.
 */
using System;
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(7, "Mark guest orders in item_orders")]
    public class M07_MarkGuestOrder : Migration
        {
        public override void Up()
            {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("GUEST").AsBoolean().Nullable();

            }

        public override void Down()
            {
            Delete.Column("GUEST").FromTable("ITEM_ORDERS");
            }
        }
    }
