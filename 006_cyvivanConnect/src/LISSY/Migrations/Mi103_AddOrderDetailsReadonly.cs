/*
 * Registers migration 103, with every schema step supplied by its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(103, "Adds READONLY field to ITEM_ORDERDETAILS")]
    public class Mi103_AddOrderDetailsReadonly : Mi103_AddOrderDetailsReadonlyBase
    { }
}
