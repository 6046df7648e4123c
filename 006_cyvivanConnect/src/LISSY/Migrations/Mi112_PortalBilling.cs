/*
 * Registers migration 112, whose schema changes are defined entirely by the shared base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(112, "Adds PortalBillingName for ITEM_ORDERS and PortalInvoiceDate in ITEM_ATTS")]
    public class Mi112_PortalBilling : Mi112_PortalBillingBase
    {} // Mi112_PortalBilling
}
