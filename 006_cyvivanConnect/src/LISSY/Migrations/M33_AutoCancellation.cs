/*
 * Migration 33 adds a not-nullable boolean Cancel column to ITEM_RESERVATIONS with default 0, plus
 * an index on its OrderId column.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 33, "Add auto cancellation" )]
	public class M33_AutoCancellation: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "Cancel" ).FromTable( "ITEM_RESERVATIONS" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_RESERVATIONS" ).AddColumn( "Cancel" ).AsBoolean().NotNullable().WithDefaultValue( 0 );
			// The index serves lookups of reservations by OrderId.
			Create.Index( "IX_ITEM_RESERVATIONS_ORDERID" ).OnTable( "ITEM_RESERVATIONS" ).OnColumn( "OrderId" );
		}

		#endregion
	}
}
