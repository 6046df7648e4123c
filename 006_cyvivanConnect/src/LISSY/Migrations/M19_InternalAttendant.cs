/*
 * Renames the ITEM_ORDERDETAILS order column to OrderId. On SQL Server it also creates ITEM_ATTS,
 * whose rows point at an order detail, and ITEM_ATT2REG, whose rows point at an ITEM_ATTS row.
 * Foreign keys link them in that chain. Down removes the tables where they exist and then restores
 * the old column name.
 */
using System;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(19, "Save attendants records in separate table")]
    public class M19_InternalAttendant : Migration
    {

        public override void Up()
        {
            // The rename runs on every provider, and the source name is written with its trailing
            // space. The clustered index that migration 16 built on this column follows the column
            // to its new name.
            Rename.Column("InternalOrderId ").OnTable("ITEM_ORDERDETAILS").To("OrderId");

            // Both tables and their foreign keys are created only on SQL Server.
            IfDatabase("sqlserver").Create.Table("ITEM_ATTS")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("OrderDetailsId").AsInt64().Nullable()
                .WithColumn("PersonId").AsString(20).Nullable()
                .WithColumn("ExternalId").AsString(20).Nullable()
                .WithColumn("RegistrationLevel").AsString(20).Nullable()
                .WithColumn("Quantity").AsInt32().Nullable()
                .WithColumn("MandateId").AsString(50).Nullable()
                .WithColumn("InvoiceNumber").AsString(50).Nullable()
                .WithColumn("PaymentSchedule").AsString(100).Nullable()

                .WithColumn("Fees").AsString(int.MaxValue).Nullable()
                .WithColumn("Coupons").AsString(int.MaxValue).Nullable();

            // AttendantId and InternalId are both nullable, so a row can exist without either
            // link.
            IfDatabase("sqlserver").Create.Table("ITEM_ATT2REG")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("AttendantId").AsInt64().Nullable()
                .WithColumn("InternalId").AsInt64().Nullable();

            


            // The foreign keys come after both CREATE TABLE steps because each key points at a
            // table made above. The nullable OrderDetailsId accepts NULL, but any value it holds
            // must be an existing ITEM_ORDERDETAILS Id.
            IfDatabase("sqlserver").Create.ForeignKey("FK_ITEM_ATT_ORDERDETAILSID").FromTable("ITEM_ATTS").ForeignColumn("OrderDetailsId").ToTable("ITEM_ORDERDETAILS").PrimaryColumn("Id");
            IfDatabase("sqlserver").Create.ForeignKey("FK_ITEM_ATT2REG_ATTENDANTID").FromTable("ITEM_ATT2REG").ForeignColumn("AttendantId").ToTable("ITEM_ATTS").PrimaryColumn("Id");

        }

        public override void Down()
        {
            // ITEM_ATT2REG is removed first because its foreign key points at ITEM_ATTS. The
            // column rename is reverted after the tables are removed.
            if (Schema.Table("ITEM_ATT2REG").Exists()) {
                // Up creates these tables only on SQL Server, so the existence checks keep Down
                // from failing on other providers.
                Delete.Table("ITEM_ATT2REG");
            }

            if (Schema.Table("ITEM_ATTS").Exists())
            {
                Delete.Table("ITEM_ATTS");
            }

            // Like the rename in Up, this runs on every provider.
            Rename.Column("OrderId").OnTable("ITEM_ORDERDETAILS").To("InternalOrderId");


        }
    }
}
