/*
 * Migration 39 adds a nullable Survey string column of up to 25 characters to ITEM_ORDERS, which
 * Down removes.
 */
namespace cyvivan.Connect.LISSY.Migrations
{
	using FluentMigrator;

	[Migration( 39, "Add survey field to order." )]
	public class M39_AddSurvey: Migration
	{
		public override void Down()
		{
			Delete.Column( "Survey" ).FromTable( "ITEM_ORDERS" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_ORDERS" ).AddColumn( "Survey" ).AsString( 25 ).Nullable();
		}
	}
}
