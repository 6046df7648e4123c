/*
 * Add PrivacyPolicy field and table
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(70, "Add PrivacyPolicy field and table.")]
    public class M70_AddPrivacyPolicy: Migration
    {
        public override void Up()
        {
            // Nullable boolean, so existing orders hold no value rather than a default.
            Alter.Table("ITEM_ORDERS")
                 .AddColumn("PrivacyPolicy").AsBoolean().Nullable();

            // The table and its index are created only when the table is missing, so a database
            // that already has EINWILLIGUNG keeps its existing columns and index unchanged.
            if (!Schema.Table("EINWILLIGUNG").Exists())
            {
                // Text columns use AnsiString, which maps to non-Unicode types; STATUS is a single
                // byte and BEARBEITET_AM is required.
                Create.Table("EINWILLIGUNG")
                      .WithColumn           ("ID").AsInt64().PrimaryKey().Identity()
                      .WithColumn      ("SID").AsInt64().NotNullable()
                      .WithColumn ("SID_TYP").AsAnsiString (10).NotNullable()
                      .WithColumn("SID_DATA").AsAnsiString(250).Nullable()
                      .WithColumn      ("TYP").AsAnsiString(30).NotNullable()
                      .WithColumn   ("STATUS").AsByte().NotNullable()
                      .WithColumn    ("NOTIZ").AsAnsiString(250).Nullable()
                      .WithColumn   ("BEARBEITET_AM").AsDateTime().NotNullable()
                      .WithColumn("BEARBEITET_VON").AsInt32().Nullable()
                      .WithColumn("BEARBEITET_ART").AsAnsiString(20).Nullable()
                 ;

                // Uniqueness covers SID, SID_TYP, SID_DATA, TYP and STATUS together, so two rows
                // may share SID and TYP only when another of these columns differs.
                Create.Index("IX_EINWILLIGUNG_SID_TYP")
                      .OnTable("EINWILLIGUNG")
                      .WithOptions().Unique()
                      .OnColumn("SID").Ascending()
                      .OnColumn("SID_TYP").Ascending()
                      .OnColumn("SID_DATA").Ascending()
                      .OnColumn("TYP").Ascending()
                      .OnColumn("STATUS").Ascending();
            }
        }


        public override void Down()
        {
            // Rollback removes the PrivacyPolicy column and its stored values from ITEM_ORDERS.
            Delete
                .Column("PrivacyPolicy")
                .FromTable("ITEM_ORDERS");
        }
    }
}
