/*
 * Adds a one-character non-Unicode REP_NOTRANSLATOR column to REP when it is missing.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(59, "Add rep.rep_notranslator")]
    public class M59_AddRepNoTranslator : Migration
    {
        public override void Up()
        {
            if (!Schema.Table("REP").Column("REP_NOTRANSLATOR").Exists())
            {
                // The not-null constraint needs a default, so every row already in REP gets "N"
                // when the column is added.
                Alter.Table("REP").AddColumn("REP_NOTRANSLATOR").AsAnsiString(1).NotNullable().WithDefaultValue("N");
            }
        }

        public override void Down()
        {
        }
    }
}
