/*
 * Registers migration 103 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(103, "Adds READONLY field to ITEM_ORDERDETAILS")]
    public class Mi103_AddOrderDetailsReadonly : Mi103_AddOrderDetailsReadonlyBase
    {
    }
}
