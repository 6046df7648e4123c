/*
 * Adds a nullable boolean GUEST column to ITEM_ORDERS as version 7, leaving existing orders null,
 * and Down drops it.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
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
			Delete.Column("GUEST")
					.FromTable("ITEM_ORDERS");
		}
	}
}
