/*
 * Registers migration 110, with its schema changes inherited unchanged from the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(110, "Add column HasCourseUpdates to item_v2g_courses")]
    public class Mi110_AddColumnToCooperationCourse : Mi110_AddColumnToCooperationCourseBase
    { }
}
