/*
 * Adds a nullable ERMGRUPPE text column and nullable ERMGRUPPE_VON and ERMGRUPPE_BIS date columns
 * to TEILNEHMER at version 80, each only when missing.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations {

    [Migration(80, "Add geo data to venue.")]
    public class M80_AddDiscountDetails : Migration {

        public override void Up() {
            // When TEILNEHMER does not exist, Up does nothing yet version 80 is still recorded as
            // applied, so this migration never adds the columns later.
            if (Schema.Table("TEILNEHMER").Exists()) {
                if (!Schema.Table("TEILNEHMER").Column("ERMGRUPPE").Exists()) {
                    Alter.Table("TEILNEHMER").AddColumn("ERMGRUPPE").AsAnsiString(30).Nullable();
                }

                if (!Schema.Table("TEILNEHMER").Column("ERMGRUPPE_VON").Exists()) {
                    Alter.Table("TEILNEHMER").AddColumn("ERMGRUPPE_VON").AsDateTime().Nullable();
                }

                if (!Schema.Table("TEILNEHMER").Column("ERMGRUPPE_BIS").Exists()) {
                    Alter.Table("TEILNEHMER").AddColumn("ERMGRUPPE_BIS").AsDateTime().Nullable();
                }
            }
        }

        public override void Down() {
        }
    }
}
