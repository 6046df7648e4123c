/*
 * Migration 118 holds no logic of its own; all of its steps come from
 * Mi118_AddCoopCourseShareBase.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(118, "Add \"MasterShare\" column to item_v2g_courses")]
    public class Mi118_AddCoopCourseShare : Mi118_AddCoopCourseShareBase
    {       
    }
}
