/*
 * Migration 34 adds a reservation mode and an optional hold-until time to order detail rows; Down
 * drops both columns in one expression.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(34, "Add separate reservation mode")]
    public class M34_AddSeparateReservationMode : Migration
    {
        public override void Up()
        {
            // Existing rows get the string None, and HoldReservationTill stays null until set.
            Alter.Table("ITEM_ORDERDETAILS").AddColumn("ReservationMode").AsString().NotNullable().WithDefaultValue("None").AddColumn("HoldReservationTill").AsDateTime().Nullable();
        }

        public override void Down()
        {
            Delete.Column("ReservationMode").Column("HoldReservationTill").FromTable("ITEM_ORDERDETAILS");

        }
    }
}
