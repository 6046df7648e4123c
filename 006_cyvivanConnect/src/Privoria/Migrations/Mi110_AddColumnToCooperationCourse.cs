/*
 * Registers migration 110 with FluentMigrator, so it runs after 109; its Up and Down steps come
 * from the inherited base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(110, "Add column HasCourseUpdates to item_v2g_courses")]
    public class Mi110_AddColumnToCooperationCourse : Mi110_AddColumnToCooperationCourseBase
    {
    }
}
