/*
 * Adds a nullable NOTE text column of maximum length to ITEM_ATTS; rolling back drops the column
 * along with any notes stored in it.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(55, "M55 AddAttNote.")]
    public class M55_AddAttNote : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ATTS").AddColumn("NOTE").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("NOTE").FromTable("ITEM_ATTS");
        }
    }
}
