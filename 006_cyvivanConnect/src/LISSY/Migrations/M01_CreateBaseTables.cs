/*
 * Defines schema migration number 1, which sets up five ITEM_* tables for web changes, orders,
 * order details, mail jobs and generic jobs. Up creates each table only when it does not already
 * exist, so a database that already holds some of them keeps those untouched and gains only the
 * missing ones. Down removes them in the reverse order, dropping the order details before the
 * orders they point to.
 */
using System;

using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
{
    /// <summary>
    /// The number 1 fixes this migration's place in the run order, and the text is its description.
    /// </summary>
    [Migration(1, "INIT - Create ITEM_*-Tables")]
    public class M01_CreateBaseTables : Migration
    {
        public override void Up()
        {
            // Each table has an Int64 identity primary key, so ID values are assigned by the
            // database on insert.
            if(!Schema.Table("ITEM_WEB_CHANGES").Exists())
                Create.Table("ITEM_WEB_CHANGES")
                    .WithColumn("ID").AsInt64().NotNullable().PrimaryKey().Identity()
                    .WithColumn("SID").AsString(20).NotNullable()
                    .WithColumn("TABLENAME").AsString(50).NotNullable()
                    .WithColumn("WEB_ACTION").AsByte().Nullable()
                    .WithColumn("WEB_STATE").AsByte().Nullable()
                    .WithColumn("DATUM").AsDateTime().NotNullable()
                    .WithColumn("DELETED").AsBoolean().NotNullable();

            // Columns sized Int32.MaxValue ask the provider for its largest text type, used here
            // for free-form payloads such as protocols, errors, payment details and coupons.
            if(!Schema.Table("ITEM_ORDERS").Exists())
                Create.Table("ITEM_ORDERS")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("OneWay").AsBoolean().NotNullable()
                    .WithColumn("ValidationStatus").AsString(25).NotNullable()
                    .WithColumn("BookingStatus").AsString(25).NotNullable()
                    .WithColumn("Protocols").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("ValidationErrors").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("BookingErrors").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("OrderId").AsGuid().Nullable()
                    .WithColumn("OrderDate").AsDateTime().Nullable()
                    .WithColumn("Culture").AsString(5).Nullable()
                    .WithColumn("Rollback").AsBoolean().Nullable()
                    .WithColumn("Tan").AsString(50).Nullable()
                    .WithColumn("UserAccountId").AsString(30).Nullable()
                    .WithColumn("BillToAddressId").AsString(30).Nullable()
                    .WithColumn("PaymentDetails").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("RedeemedCoupons").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("Note").AsString(8000).Nullable();

            // The foreign key is created inside this block, so it only appears when the details
            // table is created here; an existing ITEM_ORDERDETAILS table gets no key added.
            if (!Schema.Table("ITEM_ORDERDETAILS").Exists())
            {
                Create.Table("ITEM_ORDERDETAILS")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("InternalOrderId").AsInt64().NotNullable()
                    .WithColumn("ValidationStatus").AsString(30).NotNullable()
                    .WithColumn("BookingStatus").AsString(30).NotNullable()
                    .WithColumn("Protocols").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("ValidationErrors").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("BookingErrors").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("CourseId").AsString(30).Nullable()
                    .WithColumn("RegistrationMode").AsString(30).NotNullable()
                    .WithColumn("Note").AsString(8000).Nullable()
                    .WithColumn("Attendants").AsString(Int32.MaxValue).Nullable()
                    ;
            
                // Links each detail row's InternalOrderId to ITEM_ORDERS.Id, so an order row
                // cannot be deleted while details still reference it.
                Create.ForeignKey("FK_ITEM_ORDERDETAILS_ITEM_ORDERS_InternalOrderId")
                    .FromTable("ITEM_ORDERDETAILS").ForeignColumn("InternalOrderId")
                    .ToTable("ITEM_ORDERS").PrimaryColumn("Id");
            }

            // AsString() without a length leaves the Status column size to the provider's default
            // string type.
            if (!Schema.Table("ITEM_JOBS_MAIL").Exists())
            {
                Create.Table("ITEM_JOBS_MAIL")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("TemplateName").AsString(8000).Nullable()
                    .WithColumn("CultureName").AsString(5).Nullable()
                    .WithColumn("DataContextType").AsString(250).Nullable()
                    .WithColumn("DataContext").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("ProcessedAt").AsDateTime().Nullable()
                    .WithColumn("Success").AsBoolean().NotNullable()
                    .WithColumn("Status").AsString().Nullable();
            }

            // MessageId and ContentId are required, while the two dates and ContentType may be
            // empty.
            if (!Schema.Table("ITEM_JOBS").Exists())
            {
                Create.Table("ITEM_JOBS")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("MessageId").AsGuid().NotNullable()
                    .WithColumn("Fetched").AsBoolean().NotNullable()
                    .WithColumn("Acked").AsBoolean().NotNullable()
                    .WithColumn("CreatedDate").AsDateTime().Nullable()
                    .WithColumn("DueDate").AsDateTime().Nullable()
                    .WithColumn("ContentType").AsString(Int32.MaxValue).Nullable()
                    .WithColumn("ContentId").AsInt32().NotNullable()
                    ;
            }
        }

        /// <summary>
        /// Drops each table only if it is present, so running Down on a partly built schema still
        /// succeeds for the tables it finds.
        /// </summary>
        public override void Down()
        {
            if (Schema.Table("ITEM_JOBS").Exists())
                Delete.Table("ITEM_JOBS");

            if (Schema.Table("ITEM_JOBS_MAIL").Exists())
                Delete.Table("ITEM_JOBS_MAIL");

            // ITEM_ORDERDETAILS must go before ITEM_ORDERS, because its foreign key references
            // ITEM_ORDERS and would block dropping the parent table first.
            if (Schema.Table("ITEM_ORDERDETAILS").Exists())
                Delete.Table("ITEM_ORDERDETAILS");

            if (Schema.Table("ITEM_ORDERS").Exists())
                Delete.Table("ITEM_ORDERS");

            if (Schema.Table("ITEM_WEB_CHANGES").Exists())
                Delete.Table("ITEM_WEB_CHANGES");
        }
    }
}
