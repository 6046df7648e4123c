/*
 * Migration 8 adds a nullable 64-bit DataContextId column to ITEM_JOBS_MAIL; rows present before
 * the migration hold null there, and rollback drops the column.
 */
using System;
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(8, "Add DataContextId in ITEM_JOBS_MAIL for easier joins")]
    public class M08_DataContextId : Migration
        {
        public override void Up()
            {
            Alter.Table("ITEM_JOBS_MAIL")
                .AddColumn("DataContextId").AsInt64().Nullable();

            }

        public override void Down()
            {
            Delete.Column("DataContextId").FromTable("ITEM_JOBS_MAIL");
            }
        }
    }
