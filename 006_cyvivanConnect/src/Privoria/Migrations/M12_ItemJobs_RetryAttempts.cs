/*
 * Adds a nullable Attempts integer to ITEM_JOBS and a nullable Internal flag to ITEM_JOBS_MAIL as
 * version 12, and Down removes each column from its own table, leaving existing rows null until
 * written.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(12, "ITEM_JOBS-table has new field RetryAttempts to enable cyvivan.Connect-Webservice to retry mail delivery.")]
	public class M12_ItemJobs_RetryAttempts : Migration
	{
		public override void Up()
		{
			Alter.Table("ITEM_JOBS")
				.AddColumn("Attempts").AsInt32().Nullable();
			Alter.Table("ITEM_JOBS_MAIL")
				.AddColumn("Internal").AsBoolean().Nullable();
		}

		public override void Down()
		{
			Delete.Column("Attempts")
					.FromTable("ITEM_JOBS");
			Delete.Column("Internal")
					.FromTable("ITEM_JOBS_MAIL");
		}
	}
}
