/*
 * Registers migration 99 with FluentMigrator, after 98; its Up and Down steps come from the
 * inherited base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(99, "Add Table to send push notification asynchronously")]
    public class M99_AddPushNotificationJobTable : M99_AddPushNotificationJobTableBase
    {
    }
}
