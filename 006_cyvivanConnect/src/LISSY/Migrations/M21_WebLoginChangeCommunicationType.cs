/*
 * Defines migration 21 with empty Up and Down. Running it changes no schema and no data; only the
 * recorded version moves.
 */
using FluentMigrator;
using FluentMigrator.Expressions;
using cyvivan.Connect.LISSY.Entities;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(21, "Change type for web login communication record.")]
    public class M21_WebLoginChangeCommunicationType : Migration
    {

        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
