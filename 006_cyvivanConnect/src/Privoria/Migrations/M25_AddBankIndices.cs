/*
 * Adds two indexes to STAMMBV, one on IBAN and one on KONTO followed by BLZ, so lookups by IBAN,
 * by KONTO, or by KONTO with BLZ can use an index. On SQL Server each index is created only when
 * sys.indexes has no index of that name on the table, so Up also runs on databases that already
 * have them.
 */
namespace cyvivan.Connect.Privoria.Migrations
{
    using FluentMigrator;

    /// <summary>
    /// Adds indices on the bank table.
    /// </summary>
    [Migration(25, "Alter Bank indices.")]
    public class M25_AddBankIndices : Migration
    {
        /// <see href="https://docs.fluentmigrator.com/fluentmigrator/migrations/execute.sql">FluentMigrator Doc</see>
        private const string MSSQL_UP = @"

IF  NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[STAMMBV]') AND name = N'IX_ITEM_STAMMBV_IBAN')
BEGIN
	create index [IX_ITEM_STAMMBV_IBAN] on [dbo].[STAMMBV] ([IBAN] asc)
END


IF  NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[STAMMBV]') AND name = N'IX_ITEM_STAMMBV_KONTO_BLZ')
BEGIN
	create index [IX_ITEM_STAMMBV_KONTO_BLZ] on [dbo].[STAMMBV] ([KONTO] asc, [BLZ] asc)
END


";

        /// <see href="https://docs.fluentmigrator.com/fluentmigrator/migrations/execute.sql">FluentMigrator Doc</see>
        private const string MSSQL_DOWN = @"

IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[STAMMBV]') AND name = N'IX_ITEM_STAMMBV_IBAN')
BEGIN
	drop index [IX_ITEM_STAMMBV_IBAN] on [dbo].[STAMMBV] 
END


IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[STAMMBV]') AND name = N'IX_ITEM_STAMMBV_KONTO_BLZ')
BEGIN
	drop index [IX_ITEM_STAMMBV_KONTO_BLZ] on [dbo].[STAMMBV]
END


";


        /// <inheritdoc />
        public override void Up()
        {
            this.IfDatabase("sqlserver").Execute.Sql(MSSQL_UP);

            // Oracle has no existence check here, so an index of the same name that is already
            // present makes this statement fail.
            this.IfDatabase("oracle").Execute.Sql(@"CREATE INDEX IX_ITEM_STAMMBV_IBAN ON STAMMBV (IBAN ASC)");

            this.IfDatabase("oracle").Execute.Sql(@"CREATE INDEX IX_ITEM_STAMMBV_KONTO_BLZ ON STAMMBV (KONTO ASC, BLZ ASC)");
        }

        /// <inheritdoc />
        public override void Down()
        {
            // Oracle index names belong to the schema, so DROP INDEX needs no table name.
            this.IfDatabase("oracle").Execute.Sql(@"DROP INDEX IX_ITEM_STAMMBV_IBAN");
            this.IfDatabase("oracle").Execute.Sql(@"DROP INDEX IX_ITEM_STAMMBV_KONTO_BLZ");
         }
    }
}
