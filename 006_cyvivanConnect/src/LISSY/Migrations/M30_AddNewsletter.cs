/*
 * Migration 30 adds a not-nullable boolean Newsletter column to ITEM_ORDERS with default 0, so
 * existing orders read as false; Down drops the column.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 30, "Add newsletter field to order." )]
	public class M30_AddNewsletter: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "Newsletter" ).FromTable( "ITEM_ORDERS" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_ORDERS" ).AddColumn( "Newsletter" ).AsBoolean().NotNullable().WithDefaultValue( 0 );
		}

		#endregion
	}
}
