/*
 * Adds a nullable GUID column ProcessedBy to ITEM_JOBS and indexes it through raw SQL. Down drops
 * the index and then the column.
 */
using System;

using FluentMigrator;
using FluentMigrator.Expressions;
using cyvivan.Connect.LISSY.Entities;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(22, "Add processed by flag to item_jobs")]
    public class M22_WebLoginChangeCommunicationType : Migration
    {

        public override void Up()
        {

            Alter.Table("ITEM_JOBS").AddColumn("ProcessedBy").AsGuid().Nullable();
            Execute.Sql("CREATE INDEX IX_ITEMJOBS_ProcessedBy ON ITEM_JOBS ( ProcessedBy ASC)");

        }

        public override void Down()
        {
            // The index must go first, because SQL Server refuses to drop a column that an index
            // still uses.
            Execute.Sql("DROP INDEX IX_ITEMJOBS_ProcessedBy ON ITEM_JOBS");
            Delete.Column("ProcessedBy").FromTable("ITEM_JOBS");
        }
    }
}
