/*
 * Changes the Art of every communication record labelled 'Web-Login' from 'E' to 'I', in both
 * KOMMUNIKATION and HLKOMMUNIKATION, with a communication trigger disabled during the updates.
 * Rows already set to 'I' are left alone, so running it again changes nothing, and Down leaves the
 * data as it is.
 */
namespace cyvivan.Connect.Privoria.Migrations
{
    using FluentMigrator;

    /// <summary>
    /// Migrations for Change type of web login communication record
    /// </summary>
    [Migration(21, "Change type for web login communication record.")]
    public class M21_WebLoginChangeCommunicationType : Migration
    {
        /// <see href="https://docs.fluentmigrator.com/fluentmigrator/migrations/execute.sql">FluentMigrator Doc</see>
        public const string MSSQL_UP = @"

IF EXISTS (    SELECT *    FROM sys.objects    WHERE [type] = 'TR' AND [name] = 'TR_ITEM_KOMMUNIKATION')
    DISABLE TRIGGER TR_ITEM_KOMMUNIKATION ON KOMMUNIKATION;


update KOMMUNIKATION set art='I' where bezeichner='Web-Login' and art='E'

update HLKOMMUNIKATION set art='I' where bezeichner='Web-Login' and art='E'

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

    update KOMMUNIKATION set art='I' where bezeichner='Web-Login' and art='E';
    update HLKOMMUNIKATION set art='I' where bezeichner='Web-Login' and art='E';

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
            // The trigger is disabled and re-enabled only after sys.objects shows it exists, so
            // databases without it still run both updates.
            this.IfDatabase("sqlserver").Execute.Sql(MSSQL_UP);
            // Each ALTER TRIGGER runs in its own block that ignores any error, so a missing
            // trigger does not abort the updates between them.
            this.IfDatabase("oracle").Execute.Sql(ORACLE_UP);
         }

        /// <inheritdoc />
        public override void Down()
        {
        }
    }
}
