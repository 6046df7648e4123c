/*
 * Adds a nullable WS_Version text column of up to 20 characters to ITEM_ORDERS as version 4, and
 * Down drops it.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(4, "Add column WS_Version to the table item_orders")]
	public class M04_WSVersionInOrders : Migration
	{
		public override void Up()
		{
			Alter
				.Table("ITEM_ORDERS")
				.AddColumn("WS_Version")
					.AsString(20)
					.Nullable();
		}

		public override void Down()
		{
			Delete
				.Column("WS_Version")
				.FromTable("ITEM_ORDERS");
		}
	}
}
