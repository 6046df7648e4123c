/*
 * Adds a nullable OptionalItems text column of maximum length to ITEM_ATTS; rollback drops the
 * column together with its data.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(62, "Add att optional items")]
    public class M62_AddAttOptionalItems : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ATTS").AddColumn("OptionalItems").AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("OptionalItems").FromTable("ITEM_ATTS");
        }
    }
}
