/*
 * Registers migration 113 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(113, "Adds colums for portal orders as guest")]
    public class Mi113_PortalGuestOrders : Mi113_PortalGuestOrderBase
    {
    }
}
