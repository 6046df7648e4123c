/*
 * Registers migration 116; the base class defines every schema step it applies.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(116, "Add \"DataContext\" column to PortalOrder")]
    public class Mi116_AddDataContextToPortalOrder : Mi116_AddDataContextToPortalOrderBase
    {}
}
