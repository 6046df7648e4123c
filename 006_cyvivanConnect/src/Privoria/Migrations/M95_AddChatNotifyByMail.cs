/*
 * Registers migration 95 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(95, "Add colum to chat posts for mail notification")]
    public class M95_AddChatNotifyByMail : M95_AddChatNotifyByMailBase
    {
    }
}
