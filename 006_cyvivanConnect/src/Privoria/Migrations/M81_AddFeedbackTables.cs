/*
 * Registers migration 81 with FluentMigrator; all schema changes are inherited from its base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(81, "Add feedback tables.")]
    public class M81_AddFeedbackTables : M81_AddFeedbackTablesBase
    {
    }
}
