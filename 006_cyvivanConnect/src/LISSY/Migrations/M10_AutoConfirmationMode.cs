/*
 * Migration 10 creates an ITEM_RESERVATIONS table with a self-incrementing 64-bit Id primary key
 * and a required GUID OrderId column.
 */
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
    {
    [Migration(10, "Autoconfirmation mode")]
    public class M10_AutoConfirmationMode : Migration
        {
        public override void Up()
            {
            Create.Table("ITEM_RESERVATIONS")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("OrderId").AsGuid().NotNullable();


            }

        public override void Down()
            {
            // Checking existence first means rollback does not fail when the table is already
            // gone.
            if (Schema.Table("ITEM_RESERVATIONS").Exists())
                Delete.Table("ITEM_RESERVATIONS");
            }
        }
    }
