/*
 * Registers migration 107 with FluentMigrator, which orders it by number; all schema changes are
 * inherited from its base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(107, "Add Column NewsletterPostal to ITEM_ORDERS")]
    public class Mi107_AddOrderNewsletterPostal : Mi107_AddOrderNewsletterPostalBase
    {
    }
}
