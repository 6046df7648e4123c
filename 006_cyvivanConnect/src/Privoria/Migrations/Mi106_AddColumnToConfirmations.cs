/*
 * Registers migration 106 with FluentMigrator, so it runs after 105; its Up and Down steps come
 * from the inherited base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(106, "Add COlumn Confirmed_by to ITEM_CONFIRMATIONS")]
    public class Mi106_AddColumnToConfirmations : Mi106_AddColumnToConfirmationsBase
    {
    }
}
