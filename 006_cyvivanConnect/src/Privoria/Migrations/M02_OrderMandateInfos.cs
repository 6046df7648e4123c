/*
 * Adds two nullable text columns of up to 30 characters, MandateCreated and MandateRequested, to
 * ITEM_ORDERS as schema version 2; Down drops both again.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(2, "Add mandate information to ITEM_ORDERS")]
	public class M02_OrderMandateInfos : Migration
	{
		public override void Up()
		{
			 Alter.Table("ITEM_ORDERS").AddColumn("MandateCreated").AsString(30).Nullable()
																.AddColumn("MandateRequested").AsString(30).Nullable();
		}
		public override void Down()
		{
			Delete.Column("MandateCreated").Column("MandateRequested").FromTable("ITEM_ORDERS");
		}
	}
}
