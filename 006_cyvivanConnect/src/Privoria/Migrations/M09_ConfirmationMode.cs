/*
 * Adds a nullable 64-bit DataContextId column to ITEM_JOBS_MAIL; registered as version 8, it runs
 * before the version 9 migration.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(8, "Confirmation mode")]
	public class M09_ConfirmationMode : Migration
	{
		public override void Up()
		{
			Alter.Table("ITEM_JOBS_MAIL")
				.AddColumn("DataContextId").AsInt64().Nullable();
		}

		public override void Down()
		{
			Delete.Column("DataContextId")
					.FromTable("ITEM_JOBS_MAIL");
		}
	}
}
