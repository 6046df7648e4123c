/*
 * Migration 42 renames ITEM_STATES.timestamp to last_modified_at, and Down renames it back. It
 * needs the table that migration 40 creates.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 42, "RenameItemStatesTimestamp." )]
	public class M42_RenameItemStatesTimestamp: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Rename.Column( "last_modified_at" ).OnTable( "ITEM_STATES" ).To( "timestamp" );
		}

		public override void Up()
		{
			Rename.Column( "timestamp" ).OnTable( "ITEM_STATES" ).To( "last_modified_at" );
		}

		#endregion
	}
}
