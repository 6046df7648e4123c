/*
 * Adding the geo table for geo data.
 */

using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    /// <summary>
    /// Version 47 of the schema.
    /// </summary>
    [Migration(47, "Adding the geo table for geo data.")]
    public class M47_AddGeoTable: Migration
    {
        public override void Up()
        {
            // One row per venue with latitude and longitude as floats, a required score and a
            // nullable success flag; venue_hash is a required 32-bit value stored beside venue_id,
            // and only the primary key is indexed.
            Create.Table("ITEM_VENUEDETAILS")
                .WithColumn   ("id").AsInt64().PrimaryKey().Identity()
                .WithColumn   ("venue_id").AsInt64().NotNullable()
                .WithColumn   ("venue_hash").AsInt32().NotNullable()
                .WithColumn   ("modified_at").AsDateTime().Nullable()
                .WithColumn   ("geo_lat").AsFloat().Nullable()
                .WithColumn   ("geo_long").AsFloat().Nullable()
                .WithColumn   ("geo_score").AsInt32().NotNullable()
                .WithColumn   ("success").AsBoolean().Nullable();
        }


        /// <summary>
        /// The Exists check lets rollback finish when the table is already gone.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table("ITEM_VENUEDETAILS").Exists())
            {
                Delete.Table("ITEM_VENUEDETAILS");
            }
        }
    }
}
