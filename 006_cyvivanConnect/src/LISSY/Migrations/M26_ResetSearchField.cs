/*
 * Migration 26 adds a one-character AKTIV column to BANKKONTEN that is not nullable and defaults
 * to J; creation is skipped when the column already exists.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 26, "Add Bankkonten.Aktiv" )]
	public class M26_ResetSearchField: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
		}

		public override void Up()
		{

			// The default writes J into every existing row, which is what allows a not-nullable
			// column on a table that already has data.
			if( !Schema.Table( "BANKKONTEN" ).Column( "AKTIV" ).Exists() )
				Create.Column( "AKTIV" ).OnTable( "BANKKONTEN" ).AsString( 1 ).NotNullable().WithDefaultValue( "J" );
		}

		#endregion
	}
}
