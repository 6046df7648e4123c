/*
 * Adds two single-column indexes, one on ITEM_ORDERDETAILS.CourseId and one on
 * ITEM_JOBS_MAIL.DataContextId.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(54, "Add index to ITEM_ORDERDETAILS.COURSE_ID.")]
    public class M54_AddOrderDetailCourseIdIndex : Migration
    {
        public override void Up()
        {
            // Each index is created only when no index of that name is present yet, so a database
            // that already has it runs this step without a duplicate-index error.
            if (!Schema.Table("ITEM_ORDERDETAILS").Index("IX_ITEM_ORDERDETAILS_COURSEID").Exists())
            {
                Create.Index("IX_ITEM_ORDERDETAILS_COURSEID").OnTable("ITEM_ORDERDETAILS").OnColumn("CourseId");
            }

            if (!Schema.Table("ITEM_JOBS_MAIL").Index("IX_ITEMJOBSMAIL_DTXID").Exists())
            {
                Create.Index("IX_ITEMJOBSMAIL_DTXID").OnTable("ITEM_JOBS_MAIL").OnColumn("DataContextId");
            }
        }

        public override void Down()
        {
        }
    }
}
