/*
 * Abstract migration step that lets ITEM_PORTAL_ORDERS mark guest orders and link an order to a
 * parent order id, adding each column only if it is absent; Down does nothing.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi113_PortalGuestOrderBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!base.Schema.Table("ITEM_PORTAL_ORDERS").Column("Guest").Exists())
            {
                // Inserts that leave out Guest store false.
                base.Alter.Table("ITEM_PORTAL_ORDERS")
                    .AddColumn("Guest").AsBoolean().WithDefaultValue(false);
            }

            if (!base.Schema.Table("ITEM_PORTAL_ORDERS").Column("ParentOrderId").Exists())
            {
                base.Alter.Table("ITEM_PORTAL_ORDERS")
                    .AddColumn("ParentOrderId").AsString(50).Nullable();
            }
        }

        public override void Down()
        {}
    }
}
