/*
 * Adds a nullable boolean item_verifiedMail column to WEB_WBLOGINS as version 6, so existing
 * logins start with no value; Down drops it.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(6, "Add Columns verifymail in Web_wbLogins.")]
	public class M06_VerifyMail : Migration
	{
		public override void Up()
		{
			Alter.Table("WEB_WBLOGINS")
				.AddColumn("item_verifiedMail").AsBoolean().Nullable();
		}
		public override void Down()
		{
			Delete.Column("item_verifiedMail")
					.FromTable("WEB_WBLOGINS");
		}
	}
}
