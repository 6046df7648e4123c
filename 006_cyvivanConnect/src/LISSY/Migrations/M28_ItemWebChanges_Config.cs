/*
 * Migration 28 adds a nullable integer EXPORTTARGET to ITEM_WEB_CHANGES and sets it to 0 on every
 * existing row. It then rebuilds index IX_IWC_SID_TABLENAME over TABLENAME, EXPORTTARGET and SID,
 * in that order.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 28, "Add field EXPORTTARGET to ITEM_WEB_CHANGES to allow for multiple simultaneously running exports." )]
	public class M28_ItemWebChanges_Config: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{
			// The index goes before the column, since SQL Server refuses to drop a column that an
			// index still includes.
			Delete.Index( "IX_IWC_SID_TABLENAME" ).OnTable( "ITEM_WEB_CHANGES" );
			Delete.Column( "EXPORTTARGET" ).FromTable( "ITEM_WEB_CHANGES" );
		}

		public override void Up()
		{
			Alter.Table( "ITEM_WEB_CHANGES" ).AddColumn( "EXPORTTARGET" ).AsInt32().Nullable();
			// Rows that existed before this migration get export target 0 instead of staying null.
			Execute.Sql( "UPDATE ITEM_WEB_CHANGES SET EXPORTTARGET=0" );
			// Any earlier index with this name is removed first; creating it again under the same
			// name would otherwise fail.
			if( Schema.Table( "ITEM_WEB_CHANGES" ).Index( "IX_IWC_SID_TABLENAME" ).Exists() ) Delete.Index( "IX_IWC_SID_TABLENAME" ).OnTable( "ITEM_WEB_CHANGES" );
			Create.Index( "IX_IWC_SID_TABLENAME" ).OnTable( "ITEM_WEB_CHANGES" ).OnColumn( "TABLENAME" ).Ascending().OnColumn( "EXPORTTARGET" ).Ascending().OnColumn( "SID" ).Ascending();
		}

		#endregion
	}
}
