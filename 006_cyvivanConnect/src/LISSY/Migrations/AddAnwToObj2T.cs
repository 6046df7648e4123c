/*
 * Adds two nullable non-Unicode text columns, ANW_STATUS (length 1) and ANW_TEXT (length 60), to
 * OBJ2TERMIN at version 84, each only when missing, so the step does nothing where they already
 * exist.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations {

    [Migration(84, "Add OBJ2TERMIN.ANW_TEXT + OBJ2TERMIN.ANW_STATUS.")]
    public class AddAnwToObj2T : Migration {

        public override void Up() {
            if (!Schema.Table("OBJ2TERMIN").Column("ANW_STATUS").Exists()) {
                Alter.Table("OBJ2TERMIN").AddColumn("ANW_STATUS").AsAnsiString(1).Nullable();
            }
            if (!Schema.Table("OBJ2TERMIN").Column("ANW_TEXT").Exists()) {
                Alter.Table("OBJ2TERMIN").AddColumn("ANW_TEXT").AsAnsiString(60).Nullable();
            }
        }

        public override void Down() {
        }
    }
}
