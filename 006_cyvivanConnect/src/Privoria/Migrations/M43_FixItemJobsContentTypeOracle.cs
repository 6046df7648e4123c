/*
 * On Oracle only, rebuilds ITEM_JOBS.CONTENTTYPE as varchar2(500 char) when it is currently NCLOB.
 * Other databases and already converted columns are left untouched, and Down does nothing.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(43, "Fix incorrect mapping for ITEM_JOBS.ContentType.")]
    public class M43_FixItemJobsContentTypeOracle : Migration
    {
        public override void Up()
        {
            // The type is changed by adding a new column, copying the data, dropping the old
            // column and renaming the new one. Each DDL statement goes through execute immediate
            // because PL/SQL cannot run DDL directly.
            string ora_sql = @"
DECLARE
  v_count number;
BEGIN

  select count(*) into v_count from user_tab_columns where table_name = 'ITEM_JOBS' and column_name = 'CONTENTTYPE' and data_type='NCLOB';
  IF (v_count >= 1) THEN
    execute immediate 'ALTER TABLE ITEM_JOBS ADD CONTENTTYPE2 varchar2(500 char)';
    execute immediate 'update ITEM_JOBS set CONTENTTYPE2=CONTENTTYPE';
    execute immediate 'alter table ITEM_JOBS drop column CONTENTTYPE';
    execute immediate 'alter table ITEM_JOBS rename column CONTENTTYPE2 to CONTENTTYPE';
    
  END IF;

  rollback;

END;
";

            this.IfDatabase("oracle").Execute.Sql(ora_sql);
        }

        public override void Down()
        {
        }
    }
}
