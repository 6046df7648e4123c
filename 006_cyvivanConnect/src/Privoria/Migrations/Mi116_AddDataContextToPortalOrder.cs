/*
 * Registers migration 116 with FluentMigrator, which orders it by number; all schema changes are
 * inherited from its base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(116, "Add \"DataContext\" column to PortalOrder")]
    public class Mi116_AddDataContextToPortalOrder : Mi116_AddDataContextToPortalOrderBase
    {
    }
}
