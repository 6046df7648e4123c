/*
 * Adds a nullable Attachments column of length int.MaxValue to ITEM_ORDERS, which FluentMigrator
 * maps to an unbounded text type such as NVARCHAR(MAX) on SQL Server. Down drops it and any stored
 * attachment data.
 */
namespace cyvivan.Connect.Privoria.Migrations
{
    using FluentMigrator;

    /// <summary>
    /// Adds the attachments field to orders.
    /// </summary>
    [Migration(75, "Add Attachments customfield to order.")]
    public class M75_AddAttachments : Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("Attachments")
                .AsString(int.MaxValue)
                .Nullable();
        }

        /// <inheritdoc />
        public override void Down()
        {
            Delete.Column("Attachments")
                .FromTable("ITEM_ORDERS");
        }
    }
}
