/*
 * Adds nullable floating-point GEO_LAT and GEO_LONG columns to FIRMA at version 79, each only when
 * missing, so the step can run where they already exist.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(79, "Add geo data to venue.")]
    public class M79_AddGeoDataToVenue : Migration {
        
        public override void Up() {
            if (!Schema.Table("FIRMA").Column("GEO_LAT").Exists()) {
                Alter.Table("FIRMA").AddColumn("GEO_LAT").AsFloat().Nullable();
            }
            if (!Schema.Table("FIRMA").Column("GEO_LONG").Exists()) {
                Alter.Table("FIRMA").AddColumn("GEO_LONG").AsFloat().Nullable();
            }
        }

        public override void Down() {
        }
    }
}
