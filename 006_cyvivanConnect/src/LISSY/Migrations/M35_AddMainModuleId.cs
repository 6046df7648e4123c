/*
 * Migration 35 adds a not-nullable 64-bit MainModuleId column to ITEM_ORDERDETAILS. Existing rows
 * receive 0 through the default, and Down drops the column.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 35, "Add main module id to order details table." )]
	public class M35_AddMainModuleId: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "MainModuleId" ).FromTable( "ITEM_ORDERDETAILS" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_ORDERDETAILS" ).AddColumn( "MainModuleId" ).AsInt64().NotNullable().WithDefaultValue( 0 );
		}

		#endregion
	}
}
