/*
 * Migration 12 adds a nullable integer Attempts column to ITEM_JOBS and a nullable boolean
 * Internal column to ITEM_JOBS_MAIL.
 */
using System;
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(12, "ITEM_JOBS-table has new field RetryAttempts to enable cyvivan.Connect-Webservice to retry mail delivery.")]
    public class M12_ItemJobs_RetryAttempts : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_JOBS")
                .AddColumn("Attempts").AsInt32().Nullable();
            Alter.Table("ITEM_JOBS_MAIL")
                .AddColumn("Internal").AsBoolean().Nullable();
        }

        public override void Down()
        {
            // Down removes the columns table by table, mirroring the two separate alterations in
            // Up.
            Delete.Column("Attempts").FromTable("ITEM_JOBS");
            Delete.Column("Internal").FromTable("ITEM_JOBS_MAIL");
        }
    }
}
