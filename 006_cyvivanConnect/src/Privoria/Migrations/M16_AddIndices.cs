/*
 * Reworks indexes on ITEM_JOBS, ITEM_ORDERS and ITEM_ORDERDETAILS, with a separate path for each
 * database provider. On SQL Server, Up runs one T-SQL batch. It first renames every ITEM_ primary
 * key to PK_<table>. It then makes the primary keys of ITEM_JOBS and ITEM_ORDERDETAILS
 * nonclustered, so that each table's clustered index can move to other columns, and adds an index
 * on ITEM_ORDERS.ORDERID. On Oracle, Up creates the same three indexes as ordinary indexes, and
 * Down drops them by name.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(16, "Rename and add indices on item_xxx tables.")]
    public class M16_AddIndices : Migration
    {

        /// <summary>
        /// The rename loop has to run before the key rebuilds, because the IF EXISTS checks look
        /// only for the names PK_ITEM_JOBS and PK_ITEM_ORDERDETAILS; a key under any other name
        /// would stay in place, and the ADD CONSTRAINT that follows would meet a second primary
        /// key. The cursor picks only keys whose name does not end with the table name, so a key
        /// already called PK_ITEM_JOBS is skipped, while one called KEY1 on ITEM_JOBS becomes
        /// PK_ITEM_JOBS. Each DROP before a CREATE lets the batch run again over indexes that
        /// already exist.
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


-- ... und in Schleife umbenennen (Namenskonvention: 'PK_<TABLE_NAME>'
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


        public override void Up()
        {
            IfDatabase("sqlserver")
                .Execute.Sql(SCRIPT);

            IfDatabase("oracle")
                .Execute.Sql("CREATE INDEX IX_ITEMJOBS_FETCH_ACK_DUEDATE ON ITEM_JOBS (FETCHED ASC, ACKED ASC, DueDate ASC)");

            IfDatabase("oracle")
                .Execute.Sql("CREATE INDEX IX_ITEM_ORDERS_ORDERID ON ITEM_ORDERS ( ORDERID ASC)");

            IfDatabase("oracle")
                .Execute.Sql("CREATE INDEX IX_ITEM_ORDERDETAILS_ORDERID ON ITEM_ORDERDETAILS  (InternalOrderId ASC)");
        }

        public override void Down()
        {
            IfDatabase("oracle")
                .Execute.Sql("DROP INDEX IX_ITEMJOBS_FETCH_ACK_DUEDATE");

            IfDatabase("oracle")
                .Execute.Sql("DROP INDEX IX_ITEM_ORDERS_ORDERID");

            IfDatabase("oracle")
                .Execute.Sql("DROP INDEX IX_ITEM_ORDERDETAILS_ORDERID");
        }
    }
}
