/*
 * Registers migration 89 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(89, "Add column discount source to ITEM_ATTS")]
    public class M89_AddDiscountSource : M89_AddDiscountSourceBase
    {
    }
}
