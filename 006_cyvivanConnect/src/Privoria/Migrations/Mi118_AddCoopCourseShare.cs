/*
 * Registers migration 118 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(118, "Add \"MasterShare\" column to item_v2g_courses")]
    public class Mi118_AddCoopCourseShare : Mi118_AddCoopCourseShareBase
    {
    }
}
