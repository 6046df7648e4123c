/*
 * Adds a composite ITEM_ORDERS (UserAccountId, Guest) index through raw SQL written for each
 * database engine; the ITEM_SUBMODULES.MAIN_MODULE_ID index is created only on Oracle.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(61, "Add order indices")]
    public class M61_AddOrderIndices : Migration
    {
        public override void Up()
        {
            // On SQL Server the index is created only when sys.indexes has no entry of that name
            // for ITEM_ORDERS.
            IfDatabase("sqlserver").Execute.Sql(@"

IF  NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_ORDERS]') AND name = N'IX_ITEMORDERS_USERACCOUNTID')
BEGIN
	create index IX_ITEMORDERS_USERACCOUNTID on ITEM_ORDERS (UserAccountId, Guest);
END

");
            
            // The DDL runs through execute immediate inside a PL/SQL block whose WHEN OTHERS
            // handler discards any error, such as an index that already exists, so the migration
            // carries on.
            IfDatabase("oracle").Execute.Sql(@"BEGIN 
  execute immediate 'create index IX_ITEMORDERS_USERACCOUNTID on ITEM_ORDERS (UserAccountId, Guest)';
EXCEPTION 
WHEN OTHERS THEN 
  NULL; 
END; ");
            
            IfDatabase("oracle").Execute.Sql(@"BEGIN 
  execute immediate 'create index IX_ITEMSUBMODULES_MAINMODULEID on ITEM_SUBMODULES (MAIN_MODULE_ID)';
EXCEPTION 
WHEN OTHERS THEN 
  NULL; 
END; ");
        }

        public override void Down()
        {
        }
    }
}
