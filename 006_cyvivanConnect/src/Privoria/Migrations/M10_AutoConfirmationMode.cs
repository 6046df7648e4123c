/*
 * Creates the ITEM_RESERVATIONS table as version 10 with a layout per database, and on any other
 * database Up creates nothing.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(10, "Autoconfirmation mode")]
	public class M10_AutoConfirmationMode : Migration
	{
		public override void Up()
		{
			// SQL Server generates Id through an identity column and stores OrderId as a Guid.
			IfDatabase("sqlserver").Create.Table("ITEM_RESERVATIONS")
				.WithColumn("Id").AsInt64().PrimaryKey().Identity()
				.WithColumn("OrderId").AsGuid().NotNullable()
				;
			// Oracle has no identity on Id, stores OrderId as a string of up to 37 characters and
			// gets a separate ID sequence.
			IfDatabase("oracle").Create.Table("ITEM_RESERVATIONS")
				.WithColumn("Id").AsInt64().PrimaryKey()
				.WithColumn("OrderId").AsString(37).NotNullable()
				;
			IfDatabase("oracle").Create.Sequence("ITEM_RESERVATIONS_ID_GEN");
		}

		public override void Down()
		{
			// The existence check lets Down run even where Up created no table.
			if (Schema.Table("ITEM_RESERVATIONS").Exists())
			{
				Delete.Table("ITEM_RESERVATIONS");
			}
			IfDatabase("oracle").Delete.Sequence("ITEM_RESERVATIONS_ID_GEN");
		}
	}
}
