/*
 * Links web logins to communication records. Up adds a nullable ITEM_KOMM_ID column and its index
 * to WEB_WBLOGINS, then runs database-specific SQL. That SQL creates one KOMMUNIKATION row of type
 * 'T', labelled 'Web-Login', for each login with a non-empty login and a positive TNR, and writes
 * that row's id back into the login. The column must exist before the SQL runs, because both
 * variants write it. A communication trigger is disabled while the rows are inserted.
 */
namespace cyvivan.Connect.Privoria.Migrations
{
    using FluentMigrator;
    using cyvivan.Connect.Privoria.Migrations;

    /// <summary>
    /// Creates communication records for existing web login records.
    /// </summary>
    [Migration(20, "Create communication records for existing web login records.")]
    public class M20_LinkWebLogin2Communication : Migration
    {
        /// <see href="https://docs.fluentmigrator.com/fluentmigrator/migrations/execute.sql">FluentMigrator Doc</see>
        public const string MSSQL_UP = @"

IF EXISTS (    SELECT *    FROM sys.objects    WHERE [type] = 'TR' AND [name] = 'TR_ITEM_KOMMUNIKATION')
    DISABLE TRIGGER TR_ITEM_KOMMUNIKATION ON KOMMUNIKATION;

-- temp. Tabelle für neue IDs anlegen
create table #t1(KOMM_ID int, LOGIN_ID int)

-- IDs für neue Kommunikations-Datensätze erstellen
insert into GEN_KOMMUNIKATION with (TABLOCKX)(DUMMY_WERT)
select id from web_wblogins where len(login)>0 and tnr > 0

insert into #t1(KOMM_ID, LOGIN_ID)
select GEN_ID, DUMMY_WERT from GEN_KOMMUNIKATION

-- GEN-Tabelle für Kommunikations-IDs leeren
delete from GEN_KOMMUNIKATION

-- Neue Kommunikationsdatensätze leeren
insert into Kommunikation(ID,NR,Typ,Bezeichner,Wert,Art,Sort,Export,wert_ziffern, Druck)
select
#t1.KOMM_ID,
LOGINS.TNR,
'T',
'Web-Login',
LOGINS.LOGIN,
'E',
isnull(c,0)+1,
'',
'',
''
from
#t1 
inner join WEB_WBLOGINS LOGINS on #t1.LOGIN_ID=LOGINS.id
left join (select NR, count(*) as c  from  KOMMUNIKATION where typ='T' group by NR) k on k.NR=logins.tnr

update web_wblogins set item_komm_id=komm_id
from #t1
where #t1.login_id=web_wblogins.id

drop table #t1

IF EXISTS (SELECT *    FROM sys.objects    WHERE [type] = 'TR' AND [name] = 'TR_ITEM_KOMMUNIKATION')
    ENABLE TRIGGER TR_ITEM_KOMMUNIKATION ON KOMMUNIKATION;

";

        /// <see href="https://docs.fluentmigrator.com/fluentmigrator/migrations/execute.sql">FluentMigrator Doc</see>
        public const string ORACLE_UP = @"
BEGIN
BEGIN
    EXECUTE IMMEDIATE 'ALTER TRIGGER IX_ITEM_KOMM DISABLE';
EXCEPTION  
when Others then
       null; --suppress exception
END;

insert into Kommunikation(ID,NR,Typ,Bezeichner,Wert,Art,Sort,Export,wert_ziffern, Druck)
select
SEQ_GEN_KOMMUNIKATION.nextval,
w.TNR,
'T',
'Web-Login',
w.LOGIN,
'E',
nvl(c,0)+1,
'',
'',
''
from
WEB_WBLOGINS w 
left join (select NR, count(*) as c  from  KOMMUNIKATION where typ='T' group by NR) k on k.NR=w.tnr
where length(w.login)>0 and w.tnr>0;

MERGE INTO WEB_WBLOGINS w
USING (SELECT min(id) as id, nr, wert FROM kommunikation where typ='T' and bezeichner='Web-Login' group by nr,wert) k 
ON (w.tnr = k.nr and w.login = k.wert)
WHEN MATCHED THEN UPDATE SET w.ITEM_KOMM_ID = k.id;


BEGIN 
    EXECUTE IMMEDIATE 'ALTER TRIGGER IX_ITEM_KOMM ENABLE';
EXCEPTION  
when Others then
       null; --suppress exception
END;

END;
";

        /// <inheritdoc />
        public override void Up()
        {
            // Logins the SQL below skips, those with an empty login or a TNR of zero or less, keep
            // null here.
            Alter.Table("WEB_WBLOGINS")
                .AddColumn("item_komm_id")
                .AsInt64()
                .Nullable();

            Execute.Sql(@"CREATE INDEX IX_WEBWBLOGINS_ITEMKOMMID ON WEB_WBLOGINS ( item_komm_id ASC)");

            // SQL Server gets new ids by inserting one GEN_KOMMUNIKATION row per login, with the
            // login id in DUMMY_WERT. It reads every row back as id pairs and then empties the
            // table, so the pairing assumes the table held no other rows. Sort is the NR's
            // existing count of 'T' rows plus one; for example, two existing rows give Sort 3.
            this.IfDatabase("sqlserver").Execute.Sql(MSSQL_UP);
            // Oracle draws ids from a sequence and then matches logins back by TNR and login text;
            // where several Web-Login rows share both, the smallest id is stored. Trigger errors
            // are swallowed, so a missing trigger does not stop the script.
            this.IfDatabase("oracle").Execute.Sql(ORACLE_UP);
         }

        /// <inheritdoc />
        public override void Down()
        {
            this.IfDatabase("sqlserver").Execute.Sql(@"DROP INDEX IX_WEBWBLOGINS_ITEMKOMMID on WEB_WBLOGINS");
            Delete.Column("ITEM_KOMM_ID")
                .FromTable("WEB_WBLOGINS");
        }
    }
}
