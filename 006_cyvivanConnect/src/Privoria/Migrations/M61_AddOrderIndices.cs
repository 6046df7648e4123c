using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add Order Indices
    /// </summary>
    [Migration(61, "Add order indices")]
    public class M61_AddOrderIndices : Migration
    {
        /// <summary>
        /// Upgrade the schema.
        /// </summary>
        /// <remarks>
        /// If you need to upgrade your base schema you can use the <see cref="Migration.Execute"/>
        /// methods which are exposed in the <see cref="Migration"/> class to perform SQL against your
        /// database.
        /// </remarks>
        public override void Up()
        {
            // The sys.indexes check skips creation when the index already exists, so a rerun does
            // not fail.
            IfDatabase("sqlserver").Execute.Sql(@"

IF  NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_ORDERS]') AND name = N'IX_ITEMORDERS_USERACCOUNTID')
BEGIN
	create index IX_ITEMORDERS_USERACCOUNTID on ITEM_ORDERS (UserAccountId, Guest);
END

");

            // Any error, including one for an index that already exists, is swallowed, so this
            // step never stops the migration.
            IfDatabase("oracle").Execute.Sql(@"BEGIN 
  execute immediate 'create index IX_ITEMORDERS_USERACCOUNTID on ITEM_ORDERS (UserAccountId, Guest)';
EXCEPTION 
WHEN OTHERS THEN 
  NULL; 
END; ");

            // Here the index is added on Oracle only; SQL Server gets no matching index on
            // ITEM_SUBMODULES from this migration.
            IfDatabase("oracle").Execute.Sql(@"BEGIN 
  execute immediate 'create index IX_ITEMSUBMODULES_MAINMODULEID on ITEM_SUBMODULES (MAIN_MODULE_ID)';
EXCEPTION 
WHEN OTHERS THEN 
  NULL; 
END; ");

        }

        /// <summary>
        /// Downgrade the schema to the previous version.
        /// </summary>
        /// <remarks>
        /// If you don't need to downgrade your schema you can leave this method empty. Note that
        /// you should never delete a table or a column in the downgrade because third party
        /// extensions may depend on that particular table, for example a custom field extension
        /// may have custom fields of that table.
        /// </remarks>
        public override void Down()
        {
        }
    }
}
