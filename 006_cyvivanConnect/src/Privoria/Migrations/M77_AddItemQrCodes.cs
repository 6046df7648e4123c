/*
 * Creates the ITEM_QRCODES table once, with a separate definition for each of SQL Server and
 * Oracle. For Oracle it also creates a sequence next to the table. Databases other than these two
 * get nothing.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(77, "Add table item qrcodes.")]
    public class M77_AddItemQrCodes : Migration
    {
        public override void Up()
        {
            // If the table already exists, nothing is done, the Oracle sequence included.
            if (!Schema.Table("ITEM_QRCODES").Exists())
            {
                // On SQL Server, Identity makes the database fill in Id for each inserted row.
                IfDatabase("sqlserver").Create.Table("ITEM_QRCODES")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("FolderPath").AsString(1000).NotNullable()
                    .WithColumn("FileName").AsString(100).NotNullable()
                    .WithColumn("Content").AsString(1000).Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().Nullable()
                    .WithColumn("Status").AsString().Nullable();
                // This Oracle definition has no Identity, so the database does not generate Id
                // values itself.
                IfDatabase("oracle").Create.Table("ITEM_QRCODES")
                    .WithColumn("Id").AsInt64().PrimaryKey()
                    .WithColumn("FolderPath").AsString(1000).NotNullable()
                    .WithColumn("FileName").AsString(100).NotNullable()
                    .WithColumn("Content").AsString(1000).Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().Nullable()
                    .WithColumn("Status").AsString().Nullable();
                // The sequence is created only together with the table, never on its own.
                IfDatabase("oracle").Create.Sequence("ITEM_QRCODES_ID_GEN");
            }
        }

        /// <summary>
        /// Down is empty, so rolling this migration back leaves the table and the sequence in
        /// place.
        /// </summary>
        public override void Down()
        {
        }
    }
}
