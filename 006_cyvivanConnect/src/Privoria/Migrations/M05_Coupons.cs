/*
 * Adds three nullable columns to ITEM_ORDERDETAILS as version 5, namely Type, CouponValue and
 * CouponNote, and Down drops all three together.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(5, "Add coupon columns to ITEM_ORDERDETAILS")]
	public class M05_Coupons : Migration
	{
		public override void Up()
		{
			 Alter.Table("ITEM_ORDERDETAILS")
																.AddColumn("Type").AsString(20).Nullable()
																.AddColumn("CouponValue").AsDecimal(13,2).Nullable()
																.AddColumn("CouponNote").AsString(255).Nullable()
				;
		}

		public override void Down()
		{
			Delete.Column("Type")
				.Column("CouponValue")
				.Column("CouponNote")
				.FromTable("ITEM_ORDERDETAILS");
		}
	}
}
