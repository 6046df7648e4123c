/*
 * Registers migration 93 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using System.Web;
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(93, "Add colum to control retrials for generic messages")]
    public class M93_AddItemChatEntities : M93_AddItemChatEntitiesBase
    {
    }
}
