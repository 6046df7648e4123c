/*
 * Creates the ITEM_QRCODES table unless it already exists. Its columns hold a file's folder and
 * name, its content, and the processing time, success and status. SQL Server and Oracle get
 * separate definitions, and only the one matching the running database is applied.
 */
using FluentMigrator;
using System;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(77, "Add table item qrcodes.")]
    public class M77_AddItemQrCodes: Migration
    {
        public override void Up()
        {
            var exists = Schema.Table("ITEM_QRCODES").Exists();

            if (!exists)
            {
                // On SQL Server the Id is an identity column, so the database assigns the keys.
                IfDatabase("sqlserver").Create.Table("ITEM_QRCODES")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("FolderPath").AsString(1000).NotNullable()
                    .WithColumn("FileName").AsString(100).NotNullable()
                    .WithColumn("Content").AsString(1000).Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().Nullable()
                    .WithColumn("Status").AsString().Nullable();

                IfDatabase("oracle").Create.Table("ITEM_QRCODES")
                    .WithColumn("Id").AsInt64().PrimaryKey()
                    .WithColumn("FolderPath").AsString(1000).NotNullable()
                    .WithColumn("FileName").AsString(100).NotNullable()
                    .WithColumn("Content").AsString(1000).Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().Nullable()
                    .WithColumn("Status").AsString().Nullable();

                // The Oracle table has no identity, so a sequence is created alongside it.
                IfDatabase("oracle").Create.Sequence("ITEM_QRCODES_ID_GEN");
            }
        }

        public override void Down()
        {}
    }
}
