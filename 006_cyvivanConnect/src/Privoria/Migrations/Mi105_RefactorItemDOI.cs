/*
 * Registers migration 105 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(105, "Rename ITEM_DOI to ITEM_CONFIRMATIONS and add some columns")]
    public class Mi105_RefactorItemDOI : Mi105_RefactorItemDOIBase
    {
    }
}
