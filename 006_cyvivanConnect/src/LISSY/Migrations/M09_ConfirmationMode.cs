/*
 * Migration 9 adds nullable Token and ConfirmationBy columns, each up to 50 characters, to
 * ITEM_ORDERS, and removes both together on rollback.
 */
using System;
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(9, "Confirmation mode")]
    public class M09_ConfirmationMode : Migration
        {
        public override void Up()
            {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("Token").AsString(50).Nullable()
                .AddColumn("ConfirmationBy").AsString(50).Nullable()
                ;

            }

        public override void Down()
            {
            Delete.Column("Token").Column("ConfirmationBy").FromTable("ITEM_ORDERS");
            }
        }
    }
