/*
 * Adds a nullable IPv4 column to ITEM_ORDERS as version 15; its 15 characters fit the longest
 * dotted address, 255.255.255.255.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(15, "Add IPv4 to ITEM_ORDERS")]
	public class M15_AddIpToOrder : Migration
	{
		public override void Up()
		{
			Alter.Table("ITEM_ORDERS")
				.AddColumn("IPv4").AsString(15).Nullable();
		}
		public override void Down()
		{
			Delete.Column("IPv4")
					.FromTable("ITEM_ORDERS");
		}
	}
}
