/*
 * Runs one script on SQL Server only. It renames the primary keys of ITEM_ tables to PK_<table>
 * and adds an ORDERID index on ITEM_ORDERS. It also moves the clustered index of ITEM_JOBS and
 * ITEM_ORDERDETAILS from the primary key to the columns those tables are queried by. Down is
 * empty, so rolling back keeps every renamed key and new index.
 */
using System;
using System.Linq;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(16, "Rename and add indices on item_xxx tables.")]
    public class M16_AddIndices : Migration
    {
        /// <summary>
        /// The cursor selects primary keys whose name does not end in the table name: a key
        /// PK_ITEM_JOBS_1 on ITEM_JOBS is renamed to PK_ITEM_JOBS, while PK_ITEM_JOBS is left
        /// alone. The renaming must come first because the later steps look up the keys by their
        /// PK_ names. A table holds only one clustered index, so each key is dropped and re-added
        /// as nonclustered before the new clustered index is built. The IF EXISTS guards let the
        /// script be run again.
        /// </summary>
        internal const string SCRIPT = @"
declare @table nvarchar(100), @constraint nvarchar(100)
declare @sql nvarchar(1000)

-- Falsch benannte Indizes suchen ...
declare templ cursor for
SELECT tc.TABLE_NAME, tc.CONSTRAINT_NAME
FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
        JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE ccu ON tc.CONSTRAINT_NAME = ccu.Constraint_name
WHERE tc.CONSTRAINT_TYPE = 'Primary Key' and tc.TABLE_NAME like 'ITEM_%' and tc.CONSTRAINT_NAME not like '%'+tc.TABLE_NAME


-- ... und in Schleife um benennen (Namenskonvention: 'PK_<TABLE_NAME>'
open templ
Fetch next from templ into @table,@constraint

while @@FETCH_STATUS=0
Begin 
	
	set @sql='EXEC sp_rename N''dbo.'+@table+'.'+@constraint+''', N''PK_'+@table+''', N''INDEX'''
	print @sql
	EXECUTE sp_executesql @sql
	Fetch next from templ into @table,@constraint
end

deallocate templ


/* ITEM_JOBS: 
Neuen clustered Index [IX_ITEM_JOBS_FETCHED_ACKED_DUEDATE] anlegen, um Abfrage nach offenen Jobs zu verschnellern.
Alter clustered Index von Primärschlüssel muss vorher geändert werden.
*/
IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_JOBS]') AND name = N'PK_ITEM_JOBS')
	ALTER TABLE [dbo].[ITEM_JOBS] DROP CONSTRAINT [PK_ITEM_JOBS]

ALTER TABLE [dbo].[ITEM_JOBS] ADD  CONSTRAINT [PK_ITEM_JOBS] PRIMARY KEY NONCLUSTERED (	[Id] ASC)


IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_JOBS]') AND name = N'IX_ITEM_JOBS_FETCHED_ACKED_DUEDATE')
	DROP INDEX [dbo].[ITEM_JOBS].[IX_ITEM_JOBS_FETCHED_ACKED_DUEDATE]
	
CREATE CLUSTERED INDEX [IX_ITEM_JOBS_FETCHED_ACKED_DUEDATE] ON ITEM_JOBS (FETCHED ASC, ACKED ASC, DueDate ASC)



-- ITEM_ORDERS: Neuen Index über OrderID (GUID) anlegen
IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_ORDERS]') AND name = N'IX_ITEM_ORDERS_ORDERID')
	DROP INDEX [dbo].[ITEM_ORDERS].[IX_ITEM_ORDERS_ORDERID]

CREATE INDEX IX_ITEM_ORDERS_ORDERID ON ITEM_ORDERS ( ORDERID ASC)



/* ITEM_ORDERDETAILS: 
Neuen clustered Index über FK InternernalOrderId 
Alter Clustered Index von Primärschlüssel muss vorher entfernt werden.
*/
IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_ORDERDETAILS]') AND name = N'PK_ITEM_ORDERDETAILS')
	ALTER TABLE [dbo].[ITEM_ORDERDETAILS] DROP CONSTRAINT PK_ITEM_ORDERDETAILS

ALTER TABLE [dbo].[ITEM_ORDERDETAILS] ADD  CONSTRAINT [PK_ITEM_ORDERDETAILS] PRIMARY KEY NONCLUSTERED ([Id] ASC)


IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[ITEM_ORDERDETAILS]') AND name = N'IX_ITEM_ORDERDETAILS_ORDERID')
	DROP INDEX [dbo].[ITEM_ORDERDETAILS].[IX_ITEM_ORDERDETAILS_ORDERID]

CREATE CLUSTERED INDEX IX_ITEM_ORDERDETAILS_ORDERID ON [dbo].[ITEM_ORDERDETAILS]  (InternalOrderId ASC)


";


        /// <summary>
        /// On any other database provider this migration does nothing.
        /// </summary>
        public override void Up()
        {
            IfDatabase("sqlserver").Execute.Sql(SCRIPT);

        }

        /// <summary>
        /// No rollback step is defined, so the old key names and clustered indexes are not
        /// restored.
        /// </summary>
        public override void Down()
        {
        }
    }
}
