/*
 * Registers migration 109 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(109, "Add Table to map cooperation courses")]
    public class Mi109_AddCooperationCoursesTable : Mi109_AddCooperationCoursesTableBase
    {
    }
}
