/*
 * Migration 13 creates ITEM_REQUESTLOGS, with an identity ID plus nullable time, type, SID, error
 * flag, request and response columns, on SQL Server only.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(13, "Log importants or erroneous requests")]
    public class M13_LogRequests : Migration
        {
        public override void Up()
            {

            // IfDatabase restricts creation to SQL Server runs; int.MaxValue length makes Request
            // and Response unbounded text columns there.
            IfDatabase("sqlserver").Create.Table("ITEM_REQUESTLOGS")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("ProcessedAt").AsDateTime().Nullable()
                .WithColumn("Type").AsString(250).Nullable()
                .WithColumn("SID").AsString(50).Nullable()
                .WithColumn("Error").AsBoolean().Nullable()
                .WithColumn("Request").AsString(int.MaxValue).Nullable()
                .WithColumn("Response").AsString(int.MaxValue).Nullable();
            }

        public override void Down()
            {
            // On other databases the table was never created, which this existence check allows
            // for.
            if (Schema.Table("ITEM_REQUESTLOGS").Exists())
                Delete.Table("ITEM_REQUESTLOGS");
            }
        }
    }
