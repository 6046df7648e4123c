/*
 * Adds two non-null boolean flags, WEB and WEB_READONLY, to ZUSATZFELD_METADATA. Each is added
 * only when it is missing, so Up also runs on databases that already have them.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(76, "Add web fields to dynamic fields meta data.")]
    public class M76_ExtraFieldsMetaData : Migration
    {
        public override void Up()
        {
            var existsWeb = Schema.Table("ZUSATZFELD_METADATA").Column("WEB").Exists();

            if (!existsWeb)
            {
                // Default 0 gives existing rows false, which a NOT NULL column added to a filled
                // table needs.
                Alter.Table("ZUSATZFELD_METADATA")
                    .AddColumn("WEB").AsBoolean().NotNullable().WithDefaultValue(0);
            }

            var existsWebReadonly = Schema.Table("ZUSATZFELD_METADATA").Column("WEB_READONLY").Exists();

            if (!existsWebReadonly)
            {
                Alter.Table("ZUSATZFELD_METADATA")
                    .AddColumn("WEB_READONLY").AsBoolean().NotNullable().WithDefaultValue(0);
            }
        }

        public override void Down()
        {
        }
    }
}
