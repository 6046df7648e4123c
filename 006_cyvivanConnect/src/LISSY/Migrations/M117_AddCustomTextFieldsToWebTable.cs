/*
 * Migration 117 adds nullable 500-character text columns dozententext and raumtext to the WEB
 * table, but only when that table exists; Down does nothing.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
    {
        [Migration(117, "Add custom lecturer and venue text fields to WEB table.")]
        public class M117_AddCustomTextFieldsToWebTable : Migration
        {
            public override void Up()
            {
                // Without a WEB table Up makes no change, and each column is added only if it is
                // missing, so running it again changes nothing.
                if (Schema.Table("WEB").Exists())
                {
                    if (!Schema.Table("WEB").Column("dozententext").Exists())
                        Alter.Table("WEB")
                        .AddColumn("dozententext").AsString(500).Nullable();

                    if (!Schema.Table("WEB").Column("raumtext").Exists())
                        Alter.Table("WEB")
                .AddColumn("raumtext").AsString(500).Nullable();
                }
            }

            public override void Down()
            {
            }
        }
    }
