/*
 * Registers migration 111 with FluentMigrator, which orders it by number; all schema changes are
 * inherited from its base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(111, "Adds table item_portal_order for order history call for portal orders")]
    public class Mi111_AddPortalOrderTable : Mi111_AddPortalOrderTableBase
    {
    }
}
