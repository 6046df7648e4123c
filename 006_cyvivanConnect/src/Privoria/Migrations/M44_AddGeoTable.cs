/*
 * Creates ITEM_VENUEDETAILS, which holds a venue's latitude, longitude, score and success flag,
 * along with a hash and a modification time. SQL Server gets an identity id. Oracle gets a plain
 * primary key plus a sequence named ITEM_VENUEDETAILS_ID_GEN. Down first checks that the table
 * exists, and only then drops the table and the Oracle sequence.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(44, "Adding the geo table for geo data.")]
    public class M44_AddGeoTable : Migration
    {

        public override void Up()
        {
            // The id and venue_id are 64-bit here, unlike the 32-bit id in ITEM_STATES.
            this.IfDatabase("sqlserver").Create.Table("ITEM_VENUEDETAILS")
                    .WithColumn("id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("venue_id").AsInt64().NotNullable()
                    .WithColumn("venue_hash").AsInt32().NotNullable()
                    .WithColumn("modified_at").AsDateTime().Nullable()
                    .WithColumn("geo_lat").AsFloat().Nullable()
                    .WithColumn("geo_long").AsFloat().Nullable()
                    .WithColumn("geo_score").AsInt32().NotNullable()
                    .WithColumn("success").AsBoolean().Nullable();

            this.IfDatabase("oracle").Create.Table("ITEM_VENUEDETAILS")
                    .WithColumn("id").AsInt64().PrimaryKey()
                    .WithColumn("venue_id").AsInt64().NotNullable()
                    .WithColumn("venue_hash").AsInt32().NotNullable()
                    .WithColumn("modified_at").AsDateTime().Nullable()
                    .WithColumn("geo_lat").AsFloat().Nullable()
                    .WithColumn("geo_long").AsFloat().Nullable()
                    .WithColumn("geo_score").AsInt32().NotNullable()
                    .WithColumn("success").AsBoolean().Nullable();

            this.IfDatabase("oracle").Create.Sequence("ITEM_VENUEDETAILS_ID_GEN");

        }

        public override void Down()
        {
            // If the table is absent, Down returns before any delete, so an Oracle sequence left
            // without its table is not dropped either.
            if (!Schema.Table("ITEM_VENUEDETAILS").Exists())
                return;

            Delete.Table("ITEM_VENUEDETAILS");

            this.IfDatabase("oracle").Delete.Sequence("ITEM_VENUEDETAILS_ID_GEN");
        }
    }
}
