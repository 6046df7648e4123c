/*
 * Migration 72 adds an indexed, non-null integer ORGANISATOR_ADRESSEN_ID column with default 0 to
 * KURS; Down is empty.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(72, "Add organization id to course")]
    public class M72_AddOrganizationId : Migration
    {
        public override void Up()
        {
            // When the column already exists, the index is skipped too; the default of 0 lets NOT
            // NULL apply to existing rows.
            if (!Schema.Table("KURS").Column("ORGANISATOR_ADRESSEN_ID").Exists())            
            {
                Alter.Table("KURS")
                    .AddColumn("ORGANISATOR_ADRESSEN_ID").AsInt32().NotNullable().WithDefaultValue(0);
                Create.Index("IX_KURS_ORGANISATOR_ID")
                    .OnTable("KURS").OnColumn("ORGANISATOR_ADRESSEN_ID").Ascending();
            }
        }

        public override void Down()
        {
        }
    }
}
