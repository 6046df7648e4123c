/*
 * Adds a nullable Unicode DataContext column of maximum length to ITEM_PORTAL_ORDERS when it is
 * absent. The class is abstract and has no Migration attribute, so a derived class must supply the
 * version.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi116_AddDataContextToPortalOrderBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_PORTAL_ORDERS").Column("DataContext").Exists())
                Alter.Table("ITEM_PORTAL_ORDERS")
                    .AddColumn("DataContext").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
        }
    }
}
