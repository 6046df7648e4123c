/*
 * Registers migration 114, inheriting all of its schema changes from the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(114, "Add item_portal_regs table")]
    public class Mi114_AddPortalRegistrationsTable : Mi114_AddPortalRegistrationsTableBase
    {
    }
}
