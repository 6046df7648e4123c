/*
 * Migration 40 creates ITEM_STATES on SQL Server only. It is a key/value table whose rows carry an
 * identity id, an export target, a timestamp, a 50-character key and an unbounded nullable value.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 40, "Create table to store infos like last export stats/date" )]
	public class M40_CreateItemStates: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Table( "ITEM_STATES" );
		}

		public override void Up()
		{
			// Because id is an identity primary key, inserts leave its value to the database.
			IfDatabase( "sqlserver" )
					.Create.Table( "ITEM_STATES" )
					.WithColumn( "id" ).AsInt32().Identity().PrimaryKey().NotNullable()
					.WithColumn( "export_target" ).AsInt32().NotNullable()
					.WithColumn( "timestamp" ).AsDateTime().NotNullable()
					.WithColumn( "key" ).AsString( 50 ).NotNullable()
					.WithColumn( "value" ).AsString( int.MaxValue ).Nullable();
		}

		#endregion
	}
}
