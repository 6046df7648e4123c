/*
 * Renames the order-id column of ITEM_ORDERDETAILS to OrderId and adds two tables. ITEM_ATTS holds
 * attendant data tied to an order detail, and ITEM_ATT2REG ties an attendant to an InternalId.
 * Both tables are created once per provider, so each database gets its own id handling. SQL Server
 * uses identity columns; Oracle gets plain primary keys and two sequences created alongside them.
 * The foreign keys are created for every provider once both tables exist. Down removes everything
 * in the reverse order.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(19, "Save attendants record in separate table")]
    public class M19_InternalAttendant : Migration
    {
        public override void Up()
        {
            Rename.Column("InternalOrderId ")
                .OnTable("ITEM_ORDERDETAILS")
                .To("OrderId");

            // This definition matches the Oracle one below except that Id is an identity column,
            // so SQL Server fills it on insert.
            IfDatabase("sqlserver")
                .Create.Table("ITEM_ATTS")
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

            IfDatabase("sqlserver")
                .Create.Table("ITEM_ATT2REG")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("AttendantId").AsInt64().Nullable()
                .WithColumn("InternalId").AsInt64().Nullable();

            // Here Id has no identity, so inserts must supply it; the sequences created below are
            // the only id source this migration provides.
            IfDatabase("oracle")
                .Create.Table("ITEM_ATTS")
                .WithColumn("Id").AsInt64().PrimaryKey()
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

            IfDatabase("oracle")
                .Create.Table("ITEM_ATT2REG")
                .WithColumn("Id").AsInt64().PrimaryKey()
                .WithColumn("AttendantId").AsInt64().Nullable()
                .WithColumn("InternalId").AsInt64().Nullable();

            IfDatabase("oracle")
                .Create.Sequence("ITEM_ATTS_ID_GEN");

            IfDatabase("oracle")
                .Create.Sequence("ITEM_ATT2REG_ID_GEN");

            // Because OrderDetailsId is nullable, an attendant row may exist without an order
            // detail; a value that is set must match an existing ITEM_ORDERDETAILS.Id.
            Create.ForeignKey("FK_ITEM_ATT_ORDERDETAILSID")
                .FromTable("ITEM_ATTS")
                .ForeignColumn("OrderDetailsId")
                .ToTable("ITEM_ORDERDETAILS")
                .PrimaryColumn("Id");

            Create.ForeignKey("FK_ITEM_ATT2REG_ATTENDANTID")
                .FromTable("ITEM_ATT2REG")
                .ForeignColumn("AttendantId")
                .ToTable("ITEM_ATTS")
                .PrimaryColumn("Id");
        }

        /// <summary>
        /// ITEM_ATT2REG is dropped first because its foreign key points at ITEM_ATTS. The Exists
        /// checks skip any table that is not there, so Down does not fail on a missing table.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table("ITEM_ATT2REG").Exists())
            {
                Delete.Table("ITEM_ATT2REG");
            }

            if (Schema.Table("ITEM_ATTS").Exists())
            {
                Delete.Table("ITEM_ATTS");
            }

            Rename.Column("OrderId").OnTable("ITEM_ORDERDETAILS").To("InternalOrderId");

            // Only the Oracle branch of Up created these sequences, so only Oracle drops them.
            IfDatabase("oracle").Execute.Sql("DROP SEQUENCE ITEM_ATT2REG_ID_GEN");
            IfDatabase("oracle").Execute.Sql("DROP SEQUENCE ITEM_ATTS_ID_GEN");
        }
    }
}
