/*
 * Adds a nullable datetime ReceivedAt column to ITEM_JOBS_MAIL, which Down drops again along with
 * its values.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add ReceivedAt field to the ItemJobMail table
    /// </summary>
    [Migration(27, "ITEM_JOBS_MAIL-table has new field ReceivedAt to ensure the mail is read by the customer.")]
    public class M27_ItemJobsMail_ReceivedAt : Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // The column name comes from the SendEmail property through nameof, so renaming that
            // property would change the name that both Up and Down use.
            Alter.Table("ITEM_JOBS_MAIL")
                .AddColumn(nameof(ServiceModel.SendEmail.ReceivedAt)).AsDateTime().Nullable();
        }

        /// <inheritdoc />
        public override void Down()
        {
            Delete.Column(nameof(ServiceModel.SendEmail.ReceivedAt))
                .FromTable("ITEM_JOBS_MAIL");
        }
     }
}
