/*
 * Migration 36 adds a not-nullable integer HashCode column to ITEM_WEB_CHANGES. Its default fills
 * existing rows with 0, and Down drops the column.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 36, "Add main module id to order details table." )]
	public class M36_AddHashCode: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "HashCode" ).FromTable( "ITEM_WEB_CHANGES" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_WEB_CHANGES" ).AddColumn( "HashCode" ).AsInt32().NotNullable().WithDefaultValue( 0 );
		}

		#endregion
	}
}
