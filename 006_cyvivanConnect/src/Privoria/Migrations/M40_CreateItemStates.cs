/*
 * Creates the ITEM_STATES key/value table, with each entry tagged by an export target and a time.
 * The table is built separately for SQL Server and Oracle. On SQL Server the id is an identity
 * column. Oracle's id has no identity, so a sequence named ITEM_STATES_ID_GEN is created beside
 * it. Down drops the table, and on Oracle only it also drops the sequence.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(40, "Create table to store infos like last export stats/date")]
    public class M40_CreateItemStates : Migration
    {

        public override void Up()
        {
            this.IfDatabase("sqlserver").Create.Table("ITEM_STATES")
                    .WithColumn("id").AsInt32().Identity().PrimaryKey().NotNullable()
                    .WithColumn("export_target").AsInt32().NotNullable()
                    .WithColumn("timestamp").AsDateTime().NotNullable()
                    .WithColumn("key").AsString(50).NotNullable()
                    .WithColumn("value").AsString(Int32.MaxValue).Nullable();


            this.IfDatabase("oracle").Create.Table("ITEM_STATES")
            .WithColumn("id").AsInt32().PrimaryKey().NotNullable()
            .WithColumn("export_target").AsInt32().NotNullable()
            .WithColumn("timestamp").AsDateTime().NotNullable()
            .WithColumn("key").AsString(50).NotNullable()
            .WithColumn("value").AsString(Int32.MaxValue).Nullable();

            

            this.IfDatabase("oracle").Create.Sequence("ITEM_STATES_ID_GEN");
        }

        public override void Down()
        {
            // Not wrapped in IfDatabase, so the table is dropped on any database.
            Delete.Table("ITEM_STATES");

            this.IfDatabase("oracle").Delete.Sequence("ITEM_STATES_ID_GEN");
        }
    }
}
