/*
 * Creates ITEM_REQUESTLOGS as version 13, with one row per logged request holding its processing
 * time, type, SID, an error flag and the full request and response texts. Both dialects share this
 * column layout and differ only in how ID is generated.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(13, "Log importants or erroneous requests")]
	public class M13_LogRequests : Migration
	{
		public override void Up()
		{
			IfDatabase("sqlserver").Create.Table("ITEM_REQUESTLOGS")
				.WithColumn("ID").AsInt64().PrimaryKey().Identity()
				.WithColumn("ProcessedAt").AsDateTime().Nullable()
				.WithColumn("Type").AsString(250).Nullable()
				.WithColumn("SID").AsString(100).Nullable()
				.WithColumn("Error").AsBoolean().Nullable()
				.WithColumn("Request").AsString(Int32.MaxValue).Nullable()
				.WithColumn("Response").AsString(Int32.MaxValue).Nullable();

			// Oracle gets no identity on ID, so a separate ITEM_REQUESTLOGS_ID_GEN sequence is
			// created alongside the table.
			IfDatabase("oracle").Create.Table("ITEM_REQUESTLOGS")
				.WithColumn("ID").AsInt64().PrimaryKey()
				.WithColumn("ProcessedAt").AsDateTime().Nullable()
				.WithColumn("Type").AsString(250).Nullable()
				.WithColumn("SID").AsString(100).Nullable()
				.WithColumn("Error").AsBoolean().Nullable()
				.WithColumn("Request").AsString(Int32.MaxValue).Nullable()
				.WithColumn("Response").AsString(Int32.MaxValue).Nullable();
			IfDatabase("oracle").Create.Sequence("ITEM_REQUESTLOGS_ID_GEN");
		}

		public override void Down()
		{
			// Only the table drop is guarded by an existence check; the Oracle sequence drop below
			// runs regardless.
			if (Schema.Table("ITEM_REQUESTLOGS").Exists())
			{
				Delete.Table("ITEM_REQUESTLOGS");
			}
			IfDatabase("oracle").Delete.Sequence("ITEM_REQUESTLOGS_ID_GEN");
		}
	}
}
