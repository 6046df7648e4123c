/*
 * Migration 34 adds two columns to ITEM_ORDERDETAILS: a not-nullable string ReservationMode that
 * defaults to None, and a nullable HoldReservationTill date-time. Down removes both in one
 * statement.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 34, "Add separate reservation mode" )]
	public class M34_AddSeparateReservationMode: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "ReservationMode" )
					.Column( "HoldReservationTill" )
					.FromTable( "ITEM_ORDERDETAILS" );
		}

		public override void Up()
		{
			// Existing rows receive None through the default, which lets the not-nullable column
			// be added to a filled table.
			Alter.Table( "ITEM_ORDERDETAILS" )
					.AddColumn( "ReservationMode" ).AsString().NotNullable().WithDefaultValue( "None" )
					.AddColumn( "HoldReservationTill" ).AsDateTime().Nullable();
		}

		#endregion
	}
}
