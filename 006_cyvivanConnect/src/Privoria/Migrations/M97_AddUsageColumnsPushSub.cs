/*
 * Registers migration 97 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(97, "Add usage columns to push subscription")]
    public class M97_AddUsageColumnsPushSub : M97_AddUsageColumnsPushSubBase
    {
    }
}
