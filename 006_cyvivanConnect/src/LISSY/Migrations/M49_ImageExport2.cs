/*
 * Add audit dates for image export
 */

using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(49, "Add audit dates for image export.")]
    public class M49_ImageExport2: Migration
    {
        public override void Up()
        {
            // The column is added only when missing and only on SQL Server, where the database
            // fills a rowversion value itself and changes it on every update of the row.
            if (!Schema.Table("OLELOG").Column("VERSION").Exists())
            {
                IfDatabase("sqlserver").Alter.Table("OLELOG")
                     .AddColumn("VERSION").AsCustom("rowversion");
            }
        }


        public override void Down()
        {
            // Like Up, this runs on SQL Server only.
            IfDatabase("sqlserver").Delete.Column("VERSION").FromTable("OLELOG");
        }
    }
}
