/*
 * Migration 70 adds a nullable PrivacyPolicy flag to ITEM_ORDERS, so existing orders hold null
 * rather than a value; Down drops it.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(70, "Add PrivacyPolicy field to order.")]
    public class M70_AddPrivacyPolicy : Migration
    {

        public override void Up()
        {
            Alter.Table("ITEM_ORDERS").AddColumn("PrivacyPolicy").AsBoolean().Nullable();
        }

        public override void Down()
        {
            Delete.Column("PrivacyPolicy").FromTable("ITEM_ORDERS");
        }
    }
}
