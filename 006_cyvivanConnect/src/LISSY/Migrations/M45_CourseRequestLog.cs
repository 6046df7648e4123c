/*
 * Add Course request logs
 */

using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    /// <summary>
    /// Registered as version 45, so FluentMigrator runs Up when migrating past this number and Down
    /// when rolling back below it.
    /// </summary>
    [Migration(45, "Add Course request logs")]
    public class M45_CourseRequestLog: Migration
    {
        public override void Up()
        {
            // Each row logs one course request, keyed by an auto-incremented 64-bit Id that the
            // attendee table refers to; the Int32.MaxValue lengths ask for unbounded text in the
            // descriptive columns.
            Create.Table("ITEM_COURSEREQUESTS")
                .WithColumn          ("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn          ("RequestId").AsString(100).NotNullable()
                .WithColumn          ("Date").AsDateTime().NotNullable()
                .WithColumn          ("CourseId").AsString(50).NotNullable()
                .WithColumn          ("RequestedCourse").AsString(Int32.MaxValue).Nullable()
                .WithColumn          ("CompanyId").AsString(50).Nullable()
                .WithColumn          ("Company").AsString(Int32.MaxValue).Nullable()
                .WithColumn          ("ContactId").AsString(50).Nullable()
                .WithColumn          ("ContactPerson").AsString(Int32.MaxValue).Nullable()
                .WithColumn          ("UrlTemplatePrivate").AsString(500).Nullable()
                .WithColumn          ("UrlTemplatePublic").AsString(500).Nullable();

            // The attendee table is created only when the target database is SQL Server.
            IfDatabase("sqlserver").Create.Table("ITEM_COURSEREQUEST_ATTS")
                .WithColumn          ("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn          ("CourseRequestLogId").AsInt64().Nullable()
                .WithColumn          ("PersonId").AsString(50);
            
            // Links each attendee row to its request row; the column is nullable, so an attendee
            // row can exist with no parent.
            Create.ForeignKey("FK_ITEM_COURSEREQUEST_ATTS_CourseRequestLogId")
                .FromTable("ITEM_COURSEREQUEST_ATTS")
                .ForeignColumn("CourseRequestLogId")
                .ToTable("ITEM_COURSEREQUESTS")
                .PrimaryColumn("Id");

            // Ascending index for finding requests by CourseId.
            Create.Index("IX_ITEM_COURSEREQUESTS_COURSEID")
                .OnTable("ITEM_COURSEREQUESTS")
                .OnColumn("CourseId")
                .Ascending();
        }


        public override void Down()
        {
            // The child table is dropped before the parent so its foreign key no longer blocks the
            // parent's removal; each Exists check lets Down finish when a table is already gone.
            if (Schema.Table("ITEM_COURSEREQUEST_ATTS").Exists())
            {
                Delete.Table("ITEM_COURSEREQUEST_ATTS");
            }

            if (Schema.Table("ITEM_COURSEREQUESTS").Exists())
            {
                Delete.Table("ITEM_COURSEREQUESTS");
            }
        }
    }
}
