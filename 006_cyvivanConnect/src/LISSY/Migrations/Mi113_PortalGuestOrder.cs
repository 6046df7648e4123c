/*
 * Registers migration 113; its schema steps come from the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(113, "Adds colums for portal orders as guest")]
    public class Mi113_PortalGuestOrder : Mi113_PortalGuestOrderBase
    {}
}
