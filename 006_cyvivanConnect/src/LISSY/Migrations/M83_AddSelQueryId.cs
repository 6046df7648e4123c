/*
 * Adds a nullable integer SEL_QUERY_ID column to REP at version 83, skipping the step if the
 * column already exists.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{

    [Migration(83, "Add REP.SEL_QUERY_ID.")]
    public class M83_AddSelQueryId : Migration
    {

        public override void Up()
        {
            if (!Schema.Table("REP").Column("SEL_QUERY_ID").Exists()) {
                Alter.Table("REP").AddColumn("SEL_QUERY_ID").AsInt32().Nullable();
            }

        }

        public override void Down()
        {
        }
    }
}
