/*
 * Registers migration 109; the base class supplies all of its schema steps.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(109, "Add Table to map cooperation courses")]
    public class Mi109_AddCooperationCoursesTable : Mi109_AddCooperationCoursesTableBase
    { }
}
