/*
 * Add index on OLELOG.SID
 */

using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(52, "Add index on OLELOG.SID.")]
    public class M52_AddOleLogIndex: Migration
    {
        public override void Up()
        {
            // The index is created only when none of this name exists, so a database that already
            // has it passes this step without error.
            if (!Schema.Table("OLELOG").Index("IX_OLELOG_SID").Exists())
            {
                Create.Index("IX_OLELOG_SID")
                    .OnTable("OLELOG")
                    .OnColumn("SID");
            }
        }

        public override void Down()
        {
        }
    }
}
