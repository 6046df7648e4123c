/*
 * Applies the steps of M86_AddItemOrdersIndexBase as migration version 86.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(86, "Add index to ITEM_ORDERS")]
    public class M86_AddItemOrdersIndex : M86_AddItemOrdersIndexBase { }
}
