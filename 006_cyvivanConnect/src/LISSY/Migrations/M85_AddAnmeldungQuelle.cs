/*
 * Adds a nullable non-Unicode QUELLE column of length 50 to ANMELDUNG at version 85, only when the
 * column is missing.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations {

    [Migration(85, "Add QUELLE to table ANMELDUNG.")]
    public class M85_AddAnmeldungQuelle : Migration {

        public override void Up() {
            if (!Schema.Table("ANMELDUNG").Column("QUELLE").Exists()) {
                Alter.Table("ANMELDUNG").AddColumn("QUELLE").AsAnsiString(50).Nullable();
            }
        }

        public override void Down() {
        }
    }
}
