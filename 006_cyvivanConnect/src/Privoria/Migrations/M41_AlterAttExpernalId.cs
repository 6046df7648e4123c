/*
 * Widens ITEM_ATTS.ExternalId to 50 characters on SQL Server and Oracle. Down is empty, so a
 * rollback keeps the wider column.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(41, "Enlarge externalId field from 20 to 50 char.")]
    public class M41_AlterAttExpernalId : Migration
    {
        public override void Up()
        {
            this.IfDatabase("sqlserver").Alter.Table("ITEM_ATTS")
            .AlterColumn("ExternalId").AsString(50).Nullable();

            this.IfDatabase("oracle").Alter.Table("ITEM_ATTS")
            .AlterColumn("ExternalId").AsString(50);
        }

        public override void Down()
        {
        }
    }
}
