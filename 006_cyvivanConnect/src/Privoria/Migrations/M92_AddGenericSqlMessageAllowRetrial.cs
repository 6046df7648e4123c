/*
 * Registers migration 92 with FluentMigrator, so it runs after 91; its Up and Down steps come from
 * the inherited base class.
 */
using System.Web;
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(92, "Add colum to control retrials for generic messages")]
    public class M92_AddGenericSqlMessageAllowRetrial : M92_AddGenericSqlMessageAllowRetrialBase
    {
    }
}
