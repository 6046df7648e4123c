/*
 * Creates the base tables for tracked web changes, orders, order details, queued mail jobs and job
 * history as FluentMigrator migration 1, and drops them again in Down. Up handles one table at a
 * time, and each block runs only when its table is missing, so a database that already has some of
 * these tables just gains the rest. Each table is built twice, once for SQL Server and once for
 * Oracle, and only the block matching the active provider takes effect. On SQL Server the Id
 * columns are identity columns; on Oracle they are plain primary keys with a separate *_ID_GEN
 * sequence created next to the table. Down removes the tables in reverse order, so order details
 * go before the orders they reference.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Version 1 puts this migration first; the runner applies Up only to databases whose version
    /// table does not yet record this number.
    /// </summary>
    [Migration(1, "INIT - Create ITEM_*-Tables")]
    public class M01_CreateBaseTables : Migration
    {
        /// <summary>
        /// Each block checks whether its table exists while Up runs, so a table created earlier,
        /// even with different columns, is left untouched, along with its index, sequence or
        /// foreign key.
        /// </summary>
        public override void Up()
        {
            // ITEM_WEB_CHANGES
            if (!Schema.Table("ITEM_WEB_CHANGES").Exists())
            {
                // On SQL Server the Id identity column numbers the rows; there is no other key.
                IfDatabase("sqlserver")
                    .Create.Table("ITEM_WEB_CHANGES")
                        .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                        .WithColumn("SID").AsString(20).NotNullable()
                        .WithColumn("TABLENAME").AsString(50).NotNullable()
                        .WithColumn("WEB_ACTION").AsByte().Nullable()
                        .WithColumn("WEB_STATE").AsByte().Nullable()
                        .WithColumn("DATUM").AsDateTime().NotNullable()
                        .WithColumn("DELETED").AsBoolean().NotNullable();

                // The Oracle variant has no Id column and no sequence, so on Oracle rows here are
                // told apart only by their column values, and the SID/TABLENAME index below is the
                // only access path.
                IfDatabase("oracle")
                    .Create.Table("ITEM_WEB_CHANGES")
                        .WithColumn("SID").AsString(20).NotNullable()
                        .WithColumn("TABLENAME").AsString(50).NotNullable()
                        .WithColumn("WEB_ACTION").AsByte().Nullable()
                        .WithColumn("WEB_STATE").AsByte().Nullable()
                        .WithColumn("DATUM").AsDateTime().NotNullable()
                        .WithColumn("DELETED").AsBoolean().NotNullable();

                // This index is not wrapped in IfDatabase and so applies on both providers. With
                // SID first, it serves lookups by SID alone as well as by SID and TABLENAME
                // together.
                Create.Index("IX_IWC_SID_TABLENAME")
                    .OnTable("ITEM_WEB_CHANGES")
                    .OnColumn("SID").Ascending()
                    .OnColumn("TABLENAME").Ascending();
            }

            // ITEM_ORDERS - Eigentlicher Auftrag mit allem verfuegbaren Daten
            if (!Schema.Table("ITEM_ORDERS").Exists())
            {
                // Both status columns are required strings of at most 25 characters. Columns sized
                // int.MaxValue map to the provider's unbounded text type rather than a
                // fixed-length string.
                IfDatabase("sqlserver")
                    .Create.Table("ITEM_ORDERS")
                        .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                        .WithColumn("OneWay").AsBoolean().NotNullable()
                        .WithColumn("ValidationStatus").AsString(25).NotNullable()
                        .WithColumn("BookingStatus").AsString(25).NotNullable()
                        .WithColumn("Protocols").AsString(int.MaxValue).Nullable()
                        .WithColumn("ValidationErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("BookingErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("OrderId").AsGuid().Nullable()
                        .WithColumn("OrderDate").AsDateTime().Nullable()
                        .WithColumn("Culture").AsString(5).Nullable()
                        .WithColumn("Rollback").AsBoolean().Nullable()
                        .WithColumn("Tan").AsString(50).Nullable()
                        .WithColumn("UserAccountId").AsString(30).Nullable()
                        .WithColumn("BillToAddressId").AsString(30).Nullable()
                        .WithColumn("PaymentDetails").AsString(int.MaxValue).Nullable()
                        .WithColumn("RedeemedCoupons").AsString(int.MaxValue).Nullable()
                        .WithColumn("Note").AsString(8000).Nullable();

                // OrderId is a Guid on SQL Server but a 37-character string here, enough for a
                // 36-character hyphenated GUID, so code reading it must accept either type. Id has
                // no Identity, so every insert must supply its own value.
                IfDatabase("oracle")
                    .Create.Table("ITEM_ORDERS")
                        .WithColumn("Id").AsInt64().PrimaryKey()
                        .WithColumn("OneWay").AsBoolean().NotNullable()
                        .WithColumn("ValidationStatus").AsString(25).NotNullable()
                        .WithColumn("BookingStatus").AsString(25).NotNullable()
                        .WithColumn("Protocols").AsString(int.MaxValue).Nullable()
                        .WithColumn("ValidationErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("BookingErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("OrderId").AsString(37).Nullable()
                        .WithColumn("OrderDate").AsDateTime().Nullable()
                        .WithColumn("Culture").AsString(5).Nullable()
                        .WithColumn("Rollback").AsBoolean().Nullable()
                        .WithColumn("Tan").AsString(50).Nullable()
                        .WithColumn("UserAccountId").AsString(30).Nullable()
                        .WithColumn("BillToAddressId").AsString(30).Nullable()
                        .WithColumn("PaymentDetails").AsString(int.MaxValue).Nullable()
                        .WithColumn("RedeemedCoupons").AsString(int.MaxValue).Nullable()
                        .WithColumn("Note").AsString(8000).Nullable();

                // The sequence is not tied to the Id column; Oracle inserts only get ids from it
                // if they ask for the next value explicitly.
                IfDatabase("oracle")
                   .Create.Sequence("ITEM_ORDERS_ID_GEN");
            }

            // ITEM_ORDERDETAILS - Details zum Auftrag
            if (!Schema.Table("ITEM_ORDERDETAILS").Exists())
            {
                // InternalOrderId holds ITEM_ORDERS.Id, enforced by the foreign key created below.
                // Status columns here allow 30 characters, not 25 as on orders, and
                // RegistrationMode is required.
                IfDatabase("sqlserver")
                    .Create.Table("ITEM_ORDERDETAILS")
                        .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                        .WithColumn("InternalOrderId").AsInt64().NotNullable()
                        .WithColumn("ValidationStatus").AsString(30).NotNullable()
                        .WithColumn("BookingStatus").AsString(30).NotNullable()
                        .WithColumn("Protocols").AsString(int.MaxValue).Nullable()
                        .WithColumn("ValidationErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("BookingErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("CourseId").AsString(30).Nullable()
                        .WithColumn("RegistrationMode").AsString(30).NotNullable()
                        .WithColumn("Note").AsString(8000).Nullable()
                        .WithColumn("Attendants").AsString(int.MaxValue).Nullable();

                // Same columns as the SQL Server variant; the only difference is that Id has no
                // Identity.
                IfDatabase("oracle")
                    .Create.Table("ITEM_ORDERDETAILS")
                        .WithColumn("Id").AsInt64().PrimaryKey()
                        .WithColumn("InternalOrderId").AsInt64().NotNullable()
                        .WithColumn("ValidationStatus").AsString(30).NotNullable()
                        .WithColumn("BookingStatus").AsString(30).NotNullable()
                        .WithColumn("Protocols").AsString(int.MaxValue).Nullable()
                        .WithColumn("ValidationErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("BookingErrors").AsString(int.MaxValue).Nullable()
                        .WithColumn("CourseId").AsString(30).Nullable()
                        .WithColumn("RegistrationMode").AsString(30).NotNullable()
                        .WithColumn("Note").AsString(8000).Nullable()
                        .WithColumn("Attendants").AsString(int.MaxValue).Nullable();

                // Id values for Oracle order details come from this sequence, which is separate
                // from the orders sequence.
                IfDatabase("oracle")
                       .Create.Sequence("ITEM_ORDERDETAILS_ID_GEN");

                // The key can be created here because the orders block above has already run, or
                // found the table present, before this point.
                IfDatabase("sqlserver")
                    .Create.ForeignKey("FK_ITEM_ORDERDETAILS_ITEM_ORDERS_InternalOrderId")
                        .FromTable("ITEM_ORDERDETAILS")
                        .ForeignColumn("InternalOrderId")
                        .ToTable("ITEM_ORDERS")
                        .PrimaryColumn("Id");

                // Same constraint as on SQL Server but under a shorter name, so any statement that
                // drops or refers to this key by name has to choose the name per provider.
                IfDatabase("oracle")
                    .Create.ForeignKey("FK_ITEM_Od2Order_OrderId")
                        .FromTable("ITEM_ORDERDETAILS")
                        .ForeignColumn("InternalOrderId")
                        .ToTable("ITEM_ORDERS")
                        .PrimaryColumn("Id");
            }

            // ITEM_JOBS_MAIL - E-Mail-Messages
            if (!Schema.Table("ITEM_JOBS_MAIL").Exists())
            {
                // Success is required while ProcessedAt is nullable, so a new row must be inserted
                // with an explicit Success value before it has been processed. Status has no
                // length, so it takes the provider's default string size.
                IfDatabase("sqlserver")
                    .Create.Table("ITEM_JOBS_MAIL")
                        .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                        .WithColumn("TemplateName").AsString(8000).Nullable()
                        .WithColumn("CultureName").AsString(5).Nullable()
                        .WithColumn("DataContextType").AsString(250).Nullable()
                        .WithColumn("DataContext").AsString(int.MaxValue).Nullable()
                        .WithColumn("ProcessedAt").AsDateTime().Nullable()
                        .WithColumn("Success").AsBoolean().NotNullable()
                        .WithColumn("Status").AsString().Nullable();

                // TemplateName is limited to 255 characters here against 8000 on SQL Server, so a
                // longer template name fits only on SQL Server.
                IfDatabase("oracle")
                        .Create.Table("ITEM_JOBS_MAIL")
                                .WithColumn("Id").AsInt64().PrimaryKey()
                                .WithColumn("TemplateName").AsString(255).Nullable()
                                .WithColumn("CultureName").AsString(5).Nullable()
                                .WithColumn("DataContextType").AsString(250).Nullable()
                                .WithColumn("DataContext").AsString(int.MaxValue).Nullable()
                                .WithColumn("ProcessedAt").AsDateTime().Nullable()
                                .WithColumn("Success").AsBoolean().NotNullable()
                                .WithColumn("Status").AsString().Nullable();

                // This sequence supplies Id values for Oracle mail job rows.
                IfDatabase("oracle")
                   .Create.Sequence("ITEM_JOBS_MAIL_ID_GEN");
            }

            // ITEM_JOBS, History of JobQueue
            if (!Schema.Table("ITEM_JOBS").Exists())
            {
                // Fetched and Acked are required flags. ContentId is a 32-bit integer, unlike the
                // 64-bit Id columns of the other tables.
                IfDatabase("sqlserver")
                    .Create.Table("ITEM_JOBS")
                        .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                        .WithColumn("MessageId").AsGuid().NotNullable()
                        .WithColumn("Fetched").AsBoolean().NotNullable()
                        .WithColumn("Acked").AsBoolean().NotNullable()
                        .WithColumn("CreatedDate").AsDateTime().Nullable()
                        .WithColumn("DueDate").AsDateTime().Nullable()
                        .WithColumn("ContentType").AsString(int.MaxValue).Nullable()
                        .WithColumn("ContentId").AsInt32().NotNullable();

                // MessageId is stored as a 37-character string instead of a Guid, as OrderId is on
                // Oracle orders.
                IfDatabase("oracle")
                    .Create.Table("ITEM_JOBS")
                        .WithColumn("Id").AsInt64().PrimaryKey()
                        .WithColumn("MessageId").AsString(37).NotNullable()
                        .WithColumn("Fetched").AsBoolean().NotNullable()
                        .WithColumn("Acked").AsBoolean().NotNullable()
                        .WithColumn("CreatedDate").AsDateTime().Nullable()
                        .WithColumn("DueDate").AsDateTime().Nullable()
                        .WithColumn("ContentType").AsString(int.MaxValue).Nullable()
                        .WithColumn("ContentId").AsInt32().NotNullable();

                // This sequence supplies Id values for Oracle job history rows.
                IfDatabase("oracle")
                   .Create.Sequence("ITEM_JOBS_ID_GEN");
            }
        }

        /// <summary>
        /// Drops in the reverse order of Up. ITEM_ORDERDETAILS must go before ITEM_ORDERS, because
        /// its foreign key would otherwise block dropping the orders table.
        /// </summary>
        public override void Down()
        {
            // Each Oracle sequence is dropped inside its table's existence check, so a sequence
            // whose table is already gone is left in place.
            if (Schema.Table("ITEM_JOBS").Exists())
            {
                // Dropping the table also removes its columns' constraints and indexes along with
                // it.
                Delete.Table("ITEM_JOBS");
                IfDatabase("oracle").Delete.Sequence("ITEM_JOBS_ID_GEN");
            }

            if (Schema.Table("ITEM_JOBS_MAIL").Exists())
            {
                Delete.Table("ITEM_JOBS_MAIL");
                IfDatabase("oracle").Delete.Sequence("ITEM_JOBS_MAIL_ID_GEN");
            }

            if (Schema.Table("ITEM_ORDERDETAILS").Exists())
            {
                // Dropping order details first also drops the foreign key into ITEM_ORDERS, which
                // clears the way for the next block.
                Delete.Table("ITEM_ORDERDETAILS");
                IfDatabase("oracle").Delete.Sequence("ITEM_ORDERDETAILS_ID_GEN");
            }

            if (Schema.Table("ITEM_ORDERS").Exists())
            {
                Delete.Table("ITEM_ORDERS");
                IfDatabase("oracle").Delete.Sequence("ITEM_ORDERS_ID_GEN");
            }

            // No sequence is dropped here because Up creates none for this table.
            if (Schema.Table("ITEM_WEB_CHANGES").Exists())
                Delete.Table("ITEM_WEB_CHANGES");
        }
    }
}
