/*
 * Adds nullable Token and ConfirmationBy text columns of up to 50 characters to ITEM_ORDERS; it is
 * registered as version 9, and Down removes both.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	/// <summary>
	/// FluentMigrator orders migrations by this number rather than by class name.
	/// </summary>
	[Migration(9, "Confirmation mode")]
	public class M08_DataContextId : Migration
	{
		public override void Up()
		{
			Alter.Table("ITEM_ORDERS")
				.AddColumn("Token").AsString(50).Nullable()
				.AddColumn("ConfirmationBy").AsString(50).Nullable();
		}

		public override void Down()
		{
			Delete.Column("Token")
				.Column("ConfirmationBy")
				.FromTable("ITEM_ORDERS");
		}
	}
}
