/*
 * Adds a nullable item_secret string of up to 50 characters and a nullable item_expiredate
 * timestamp to WEB_WBLOGINS as version 3, and Down removes both, discarding any stored values.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(3, "Add Columns Secret and Expiredate in Web_Logins. Used to request a new password")]
	public class M03_PasswordRequest : Migration
	{
		public override void Up()
		{
			 Alter.Table("WEB_WBLOGINS").AddColumn("item_secret")
																.AsString(50).Nullable()
																.AddColumn("item_expiredate").AsDateTime()
																.Nullable();
		}

		public override void Down()
		{
			Delete.Column("item_secret")
					.Column("item_expiredate")
					.FromTable("WEB_WBLOGINS");
		}
	}
}
