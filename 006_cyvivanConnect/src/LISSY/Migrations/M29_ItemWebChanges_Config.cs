/*
 * Migration 29 adds a WS_InstanceId integer column to both ITEM_ORDERS and ITEM_JOBS, not nullable
 * with default 0. Down drops the column from both tables.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 29, "Add id fields to mark origin of sql job and order items." )]
	public class M29_ItemWebChanges_Config: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "WS_InstanceId" ).FromTable( "ITEM_ORDERS" );
			Delete.Column( "WS_InstanceId" ).FromTable( "ITEM_JOBS" );
		}
		public override void Up()
		{
			// The default 0 fills every existing row, so the not-nullable column can be added to
			// tables that already hold data.
			Alter.Table( "ITEM_ORDERS" )
					.AddColumn( "WS_InstanceId" ).AsInt32().NotNullable().WithDefaultValue( 0 );
			Alter.Table( "ITEM_JOBS" )
					.AddColumn( "WS_InstanceId" ).AsInt32().NotNullable().WithDefaultValue( 0 );

		}

		#endregion
	}
}
