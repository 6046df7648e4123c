/*
 * Migration 115 adds nullable ANGENOMMEN_DATUM and ABGELEHNT_DATUM date-time columns and a
 * 1000-character RUECKMELDUNG_GRUND text column to VERTRAG; Down is empty, so rollback keeps them.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(115, "Mi115 AddColumnsToVertrag.")]
    public class Mi115_AddColumnsToVertrag : Migration
    {
        public override void Up()
        {
            // Nothing happens if VERTRAG is absent; otherwise each column is checked and added on
            // its own, so a partly applied schema gets completed.
            if (Schema.Table("VERTRAG").Exists())
            {
                if (!Schema.Table("VERTRAG").Column("ANGENOMMEN_DATUM").Exists())
                    Alter.Table("VERTRAG")
                    .AddColumn("ANGENOMMEN_DATUM").AsDateTime().Nullable();

                if (!Schema.Table("VERTRAG").Column("ABGELEHNT_DATUM").Exists())
                    Alter.Table("VERTRAG")
            .AddColumn("ABGELEHNT_DATUM").AsDateTime().Nullable();

                if (!Schema.Table("VERTRAG").Column("RUECKMELDUNG_GRUND").Exists())
                    Alter.Table("VERTRAG")
            .AddColumn("RUECKMELDUNG_GRUND").AsString(1000).Nullable();
            }
        }

        public override void Down()
        {
            
        }
    }
}
