/*
 * Migration 37 adds a nullable string column Condition of at most 30 characters to ITEM_JOBS_MAIL;
 * Down drops it again.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 37, "Add condition to mail jobs" )]
	public class M37_AddItemJobsMailCondition: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "Condition" ).FromTable( "ITEM_JOBS_MAIL" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_JOBS_MAIL" ).AddColumn( "Condition" ).AsString( 30 ).Nullable();
		}

		#endregion
	}
}
