/*
 * Migration 5 adds nullable Type, CouponValue and CouponNote columns to ITEM_ORDERDETAILS and
 * drops all three on rollback.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(5, "Add coupon columns to ITEM_ORDERDETAILS")]
    public class M05_Coupons : Migration
    {
        
        public override void Up()
        {
            // For CouponValue, precision 13 with scale 2 allows eleven digits before the point and
            // two after, at most 99999999999.99.
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("Type").AsString(20).Nullable()
                .AddColumn("CouponValue").AsDecimal(13, 2).Nullable()
                .AddColumn("CouponNote").AsString(255).Nullable()
                ;
        }

        public override void Down()
        {
            Delete.Column("Type").Column("CouponValue").Column("CouponNote").FromTable("ITEM_ORDERDETAILS");
        }
    }
}
