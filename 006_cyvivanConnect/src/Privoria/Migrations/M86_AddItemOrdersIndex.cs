/*
 * Registers migration 86 with FluentMigrator; all schema changes are inherited from its base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(86, "Add index to ITEM_ORDERS")]
    public class M86_AddItemOrdersIndex : M86_AddItemOrdersIndexBase
    {
    }
}
