/*
 * Registers migration 107; every schema step it applies is inherited from its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(107, "Add Column NewsletterPostal to ITEM_ORDERS")]
    public class Mi107_AddOrderNewsletterPostal : Mi107_AddOrderNewsletterPostalBase
    {} // Mi107_AddOrderNewsletterPostal
}
