/*
 * Registers migration 114 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(114, "Add item_portal_regs table")]
    public class Mi114_AddPortalRegistrationsTable : Mi114_AddPortalRegistrationsTableBase
    {
    }
}
