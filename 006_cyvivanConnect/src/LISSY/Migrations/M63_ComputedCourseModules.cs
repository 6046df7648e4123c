/*
 * Creates the ITEM_COMPUTED_MODULES table with an auto-numbered 64-bit key and indexes on
 * MAINMODULE_ID and COURSE_ID; rollback drops the table only if it exists.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(63, "Computed course modules")]
    public class M63_ComputedCourseModules: Migration
    {
        public override void Up()
        {
            // MAINMODULE_ID is a non-Unicode string while the other id columns are Unicode;
            // COURSE_ID, PICK_MIN and PICK_MAX may be null, and every other column is required.
            Create.Table("ITEM_COMPUTED_MODULES")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                .WithColumn("COURSE_ID").AsString(20).Nullable()
                .WithColumn("MODULE_TYPE").AsString(50).NotNullable()
                .WithColumn("SUBMODULE_ID").AsString(20).NotNullable()
                .WithColumn("SUBMODULE_NAME").AsString(100).NotNullable()
                .WithColumn("PICK_MIN").AsInt32().Nullable()
                .WithColumn("PICK_MAX").AsInt32().Nullable();

            // Each index is guarded by name, so rerunning after a partial run does not try to add
            // a duplicate.
            if (!Schema.Table("ITEM_COMPUTED_MODULES").Index("IX_ITEM_COMPUTED_MODULES_MID").Exists())
            {
                Create.Index("IX_ITEM_COMPUTED_MODULES_MID").OnTable("ITEM_COMPUTED_MODULES")
                    .OnColumn("MAINMODULE_ID");
            }
            
            if (!Schema.Table("ITEM_COMPUTED_MODULES").Index("IX_ITEM_COMPUTED_MODULES_CID").Exists())
            {
                Create.Index("IX_ITEM_COMPUTED_MODULES_CID").OnTable("ITEM_COMPUTED_MODULES")
                    .OnColumn("COURSE_ID");
            }
        }

        public override void Down()
        {
            // Checking for the table first lets rollback succeed on a database where it was never
            // created.
            if (Schema.Table("ITEM_COMPUTED_MODULES").Exists())
            {
                Delete.Table("ITEM_COMPUTED_MODULES");
            }
        }
    }
}
