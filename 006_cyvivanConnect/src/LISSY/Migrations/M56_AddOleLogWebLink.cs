/*
 * Adds a nullable WEB_URL column of up to 1000 characters to OLELOG, and skips the change when the
 * column already exists so that reruns do not fail.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(56, "M55 AddAttNote.")]
    public class M56_AddOleLogWebLink : Migration
    {
        public override void Up()
        {
            if (!Schema.Table("OLELOG").Column("WEB_URL").Exists())
            {
                Alter.Table("OLELOG").AddColumn("WEB_URL").AsString(1000).Nullable();
            }
        }

        public override void Down()
        {
        }
    }
}
