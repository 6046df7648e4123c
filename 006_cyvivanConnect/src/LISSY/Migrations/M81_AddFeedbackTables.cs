/*
 * Registers migration 81, whose schema steps all come from its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(81, "Add feedback tables.")]
    public class M81_AddFeedbackTables : M81_AddFeedbackTablesBase
    {}
}
