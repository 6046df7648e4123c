/*
 * Versioned migration that extends ITEM_V2G_COURSES with a required HasCourseUpdates flag and an
 * optional integer CourseHash. Up and Down each test whether a column exists before acting on it,
 * so either direction can run against a schema where the step was only partly applied.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(110, "Add column HasCourseUpdates to item_v2g_courses")]
    public class Mi110_AddColumnToCooperationCourseBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_V2G_COURSES").Column("HasCourseUpdates").Exists())
            {
                // A non-null column added to a table that may already hold rows needs a default,
                // and 0 gives every existing course false.
                Alter.Table("ITEM_V2G_COURSES").AddColumn("HasCourseUpdates")
                    .AsBoolean().NotNullable().WithDefaultValue(0);
            }

            if (!Schema.Table("ITEM_V2G_COURSES").Column("CourseHash").Exists())
            {
                Alter.Table("ITEM_V2G_COURSES").AddColumn("CourseHash")
                    .AsInt32().Nullable();
            }
        }

        public override void Down()
        {
            if (Schema.Table("ITEM_V2G_COURSES").Column("HasCourseUpdates").Exists())
            {
                Delete.Column("HasCourseUpdates").FromTable("ITEM_V2G_COURSES");
            }
            if (Schema.Table("ITEM_V2G_COURSES").Column("CourseHash").Exists())
            {
                Delete.Column("CourseHash").FromTable("ITEM_V2G_COURSES");
            }
        }
    }
}
