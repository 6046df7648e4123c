/*
 * Migration 25 runs raw T-SQL that acts only when the MANDATE index IX_MANDATE_BANKKONTENID is
 * missing: it makes the primary key nonclustered and clusters the table on BANKKONTEN_ID instead.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
	[Migration(25, "Alter mandate indices.")]
	public class M25_AddBankIndices: Migration
	{
		#region Constant and Static Fields

		/// <summary>
		/// The primary key is dropped and re-added as nonclustered first because a SQL Server table
		/// holds only one clustered index. The NOT EXISTS guard makes a repeated run do nothing.
		/// </summary>
		private const string ADD_INDEX_SQL = @"
IF  NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[MANDATE]') AND name = N'IX_MANDATE_BANKKONTENID')
BEGIN
	ALTER TABLE [dbo].[MANDATE] DROP CONSTRAINT [PK_MANDATE]
	ALTER TABLE [dbo].[MANDATE] ADD  CONSTRAINT [PK_MANDATE] PRIMARY KEY NONCLUSTERED ([MANDATE_ID] ASC)

	create clustered index [IX_MANDATE_BANKKONTENID] on [dbo].MANDATE(BANKKONTEN_ID)
END
";

		#endregion

		#region Public Methods and Operators

		public override void Down()
		{
		}

		public override void Up()
		{
			Execute.Sql( ADD_INDEX_SQL );
		}

		#endregion
	}
}
