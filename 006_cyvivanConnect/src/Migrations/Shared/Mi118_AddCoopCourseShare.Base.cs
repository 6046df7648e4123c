/*
 * Abstract migration step that adds a nullable integer MasterShare column to ITEM_V2G_COURSES when
 * the column is not already there.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi118_AddCoopCourseShareBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!base.Schema.Table("ITEM_V2G_COURSES").Column("MasterShare").Exists())
            {
                base.Alter.Table("ITEM_V2G_COURSES")
                    .AddColumn("MasterShare").AsInt32().Nullable();
            }
        }

        /// <summary>
        /// Down is empty, so the column stays after a rollback.
        /// </summary>
        public override void Down()
        {}
    }
}
