/*
 * Abstract migration step that adds nullable portal invoice fields, a name on ITEM_ORDERS and a
 * date on ITEM_ATTS, each only when it is missing.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi112_PortalBillingBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!base.Schema.Table("ITEM_ORDERS").Column("PortalInvoiceName").Exists())
            {
                base.Alter.Table("ITEM_ORDERS")
                    .AddColumn("PortalInvoiceName").AsString(255).Nullable();
            }

            // This check is separate from the first because it targets another table, so a run
            // that already added one column still adds the other.
            if (!base.Schema.Table("ITEM_ATTS").Column("PortalInvoiceDate").Exists())
            {
                base.Alter.Table("ITEM_ATTS")
                    .AddColumn("PortalInvoiceDate").AsDateTime().Nullable();
            }
        }

        public override void Down()
        {}
    }
}
