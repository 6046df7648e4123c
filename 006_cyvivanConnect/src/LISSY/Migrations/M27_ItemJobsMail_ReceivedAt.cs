/*
 * Migration 27 adds a nullable ReceivedAt date-time column to ITEM_JOBS_MAIL, and Down drops it
 * again.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 27, "ITEM_JOBS_MAIL-table has new field ReceivedAt to ensure the mail is read by the customer." )]
	public class M27_ItemJobsMail_ReceivedAt: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			Delete.Column( "ReceivedAt" ).FromTable( "ITEM_JOBS_MAIL" );

		}

		public override void Up()
		{
			// The column is nullable, so existing mail rows hold no value until one is written.
			Alter.Table( "ITEM_JOBS_MAIL" ).AddColumn( "ReceivedAt" ).AsDateTime().Nullable();
		}

		#endregion
	}
}
