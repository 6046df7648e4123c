/*
 * Widens ITEM_ORDERS.Referrer to a 100-character string. It uses a separate statement per
 * database, because each IfDatabase call applies only to the named engine.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(101, "Enlarge referrer field on ITEM_ORDERS")]
    public class Mi101_EnlargeOrdersReferrerBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            IfDatabase("sqlserver").Alter.Table("ITEM_ORDERS").AlterColumn("Referrer").AsString(100).Nullable();
            IfDatabase("oracle").Alter.Table("ITEM_ORDERS").AlterColumn("Referrer").AsString(100);
        }

        public override void Down()
        {
        }
    }
}
