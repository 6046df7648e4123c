/*
 * Registers migration 111; all of its schema steps come from the shared base class it extends.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(111, "Adds table item_portal_order for order history call for portal orders")]
    public class Mi111_AddPortalOrderTable : Mi111_AddPortalOrderTableBase
    {} // Mi111_AddPortalOrderTable
}
