/*
 * Adds three nullable sub-module columns to ITEM_ORDERDETAILS: a name of up to 100 characters,
 * plus integer pick maximum and minimum. Down drops the same three columns.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(46, "Add additional sub module  infos to order details table.")]
    public class M46_AddSubModulInfos: Migration
    {

        
        public override void Up()
        {
            // Nullable, so existing order detail rows need no values.
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("SubModuleName").AsString(100).Nullable()
                .AddColumn("SubModulePickMax").AsInt32().Nullable()
                .AddColumn("SubModulePickMin").AsInt32().Nullable();
        }

        public override void Down()
        {
            this.Delete.Column("SubModuleName")
                       .Column("SubModulePickMax")
                       .Column("SubModulePickMin")
                       .FromTable("ITEM_ORDERDETAILS");
        }
    }
}
