/*
 * Registers migration 96 with FluentMigrator, which orders it by number; all schema changes are
 * inherited from its base class.
 */
using System.Web;
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(96, "Add Tables for user options and psuh subscriptions")]
    public class M96_AddPushSubAndOptionEntities : M96_AddPushSubAndOptionEntitiesBase
    {
    }
}
