/*
 * Registers migration 112 with FluentMigrator; its Up and Down steps come from the inherited
 * Mi112_PortalBillingBase class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(112, "Adds PortalBillingName for ITEM_ORDERS and PortalInvoiceDate in ITEM_ATTS")]
    public class Mi112_AddPortalOrderTable : Mi112_PortalBillingBase
    {
    }
}
