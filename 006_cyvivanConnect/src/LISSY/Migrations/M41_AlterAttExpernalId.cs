/*
 * Migration 41 widens ITEM_ATTS.ExternalId to a nullable 50-character string; AlterColumn restates
 * the whole type, so nullability is given again here.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration( 41, "Enlarge externalId field from 20 to 50 char." )]
	public class M41_AlterAttExpernalId: Migration
	{
		#region Public Methods and Operators

		public override void Down()
		{

		}

		public override void Up()
		{
			Alter.Table( "ITEM_ATTS" ).AlterColumn( "ExternalId" ).AsString( 50 ).Nullable();
		}

		#endregion
	}
}
