/*
 * Registers migration 91 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using System.Web;
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(91, "Add table for generic messages")]
    public class M91_AddGenericSqlMessage : M91_AddGenericSqlMessageBase
    {
    }
}
