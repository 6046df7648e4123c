/*
 * Abstract migration step that creates ITEM_PORTAL_REGS, a flat table of portal registration
 * records with vendor, course, fee, order and participant fields. The table builder is applied for
 * SQL Server and Oracle, and Oracle also gets the ITEM_PORTAL_REGS_ID_GEN sequence. Nothing
 * happens if the table already exists.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi114_AddPortalRegistrationsTableBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!base.Schema.Table("ITEM_PORTAL_REGS").Exists())
            {
                // Every column except Id is nullable, so a row can be stored with any field
                // missing. OrderId allows 80 characters here, while ITEM_PORTAL_ORDERS.OrderId
                // holds 50, which matters when values are matched between the two tables.
                var createTable = new TableBuilder((root, options) =>
                    root.Create.Table("ITEM_PORTAL_REGS")
                        .WithOptional("Id", x => x.AsInt32().PrimaryKey(), ColumnOptions.AutoIncrement, options)
                        .WithColumn("BillingKey").AsString(50).Nullable()
                        .WithColumn("ImportedAt").AsDateTime().Nullable()
                        .WithColumn("PortalVendorId").AsString(4).Nullable()
                        .WithColumn("VendorId").AsString(4).Nullable()
                        .WithColumn("VendorName").AsString(50).Nullable()
                        .WithColumn("Cancelled").AsBoolean().Nullable()
                        .WithColumn("CourseNumber").AsString(50).Nullable()
                        .WithColumn("Period").AsString(10).Nullable()
                        .WithColumn("CourseId").AsString(50).Nullable()
                        .WithColumn("CourseTitle").AsString(500).Nullable()
                        .WithColumn("StartDate").AsDateTime().Nullable()
                        .WithColumn("EndDate").AsDateTime().Nullable()
                        .WithColumn("FullCourseFee").AsDecimal().Nullable()
                        .WithColumn("BasicCourseFee").AsDecimal().Nullable()
                        .WithColumn("BilledBasicCourseFee").AsDecimal().Nullable()
                        .WithColumn("PersonId").AsString(50).Nullable()
                        .WithColumn("RegistrationId").AsString(50).Nullable()
                        .WithColumn("OrderId").AsString(80).Nullable()
                        .WithColumn("RegistrationLevel").AsString(60).Nullable()
                        .WithColumn("OrderDate").AsDateTime().Nullable()
                        .WithColumn("PostalCode").AsString(10).Nullable()
                        .WithColumn("FirstName").AsString(200).Nullable()
                        .WithColumn("LastName").AsString(200).Nullable()
                        .WithColumn("Mail").AsString(120).Nullable()
                    );

                CreateTable("sqlserver", createTable);
                CreateTable("oracle", createTable);
                IfDatabase("oracle").Create.Sequence("ITEM_PORTAL_REGS_ID_GEN");
            }
        }

        /// <summary>
        /// Down is empty, so a rollback leaves the table, its rows and the Oracle sequence in
        /// place.
        /// </summary>
        public override void Down()
        {}
    }
}
