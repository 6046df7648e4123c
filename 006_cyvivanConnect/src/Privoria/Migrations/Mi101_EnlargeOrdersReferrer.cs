/*
 * Registers migration 101 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(101, "Enlarge referrer field on ITEM_ORDERS")]
    public class Mi101_EnlargeOrdersReferrer : Mi101_EnlargeOrdersReferrerBase
    {
    }
}
