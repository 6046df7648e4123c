/*
 * Adds two nullable columns to ITEM_ORDERS: PaymentStatus of up to 25 characters, and
 * PaymentErrors, whose int.MaxValue length gives an unbounded text column. Down drops both columns
 * in one statement.
 */
using System;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(17, "Add field required for epayment.")]
    public class M17_Epayment : Migration
    {

        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("PaymentStatus").AsString(25).Nullable()
                .AddColumn("PaymentErrors").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("PaymentStatus").Column("PaymentErrors").FromTable("ITEM_ORDERS");
        }
    }
}
