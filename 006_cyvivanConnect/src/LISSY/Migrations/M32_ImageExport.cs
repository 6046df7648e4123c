/*
 * Migration 32 adds VERSION columns on SQL Server only: a nullable VARBINARY(8) on
 * ITEM_WEB_CHANGES and a rowversion on OBJECT. Each one is skipped when the column already exists.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 32, "Add audit dates for image export." )]
	public class M32_ImageExport: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			IfDatabase( "sqlserver" ).Delete.Column( "VERSION" ).FromTable( "ITEM_WEB_CHANGES" );
			IfDatabase( "sqlserver" ).Delete.Column( "VERSION" ).FromTable( "OBJECT" );
		}

		public override void Up()
		{
			// VARBINARY(8) has the same eight-byte size as a rowversion value, so it can hold one.
			if( !Schema.Table( "ITEM_WEB_CHANGES" ).Column( "VERSION" ).Exists() )
				IfDatabase( "sqlserver" ).Alter.Table( "ITEM_WEB_CHANGES" ).AddColumn( "VERSION" ).AsCustom( "VARBINARY(8)" ).Nullable();

			if( !Schema.Table( "OBJECT" ).Column( "VERSION" ).Exists() )
				IfDatabase( "sqlserver" ).Alter.Table( "OBJECT" ).AddColumn( "VERSION" ).AsCustom( "rowversion" );
		}

		#endregion
	}
}
