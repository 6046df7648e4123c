/*
 * Migration 11 changes no schema in either direction; applying it only records version 11 as run.
 */
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(11, "Mapping of title changed")]
    public class M11_MapTitel : Migration
        {
        public override void Up()
            {
            }

        public override void Down()
            {
            }
        }
    }
