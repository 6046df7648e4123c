using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add newsletter job priority
    /// </summary>
    [Migration(60, "Add newsletter fields")]
    public class M60_AddNewsletterFields : Migration
    {
        /// <summary>
        /// Upgrade the schema.
        /// </summary>
        /// <remarks>
        /// If you need to upgrade your base schema you can use the <see cref="Migration.Execute"/>
        /// methods which are exposed in the <see cref="Migration"/> class to perform SQL against your
        /// database.
        /// </remarks>
        public override void Up()
        {
            // The NOT NULL column needs a default so rows that already exist get the value 1 when
            // the column is added.
            Alter.Table("ITEM_JOBS")
                    .AddColumn("Priority").AsByte().NotNullable().WithDefaultValue(1);

            // Existing mail jobs get 0 (false) as their value.
            Alter.Table("ITEM_JOBS_MAIL")
                    .AddColumn("UseBulkSender").AsBoolean().NotNullable().WithDefaultValue(0);
        }

        /// <summary>
        /// Downgrade the schema to the previous version.
        /// </summary>
        /// <remarks>
        /// If you don't need to downgrade your schema you can leave this method empty. Note that
        /// you should never delete a table or a column in the downgrade because third party
        /// extensions may depend on that particular table, for example a custom field extension
        /// may have custom fields of that table.
        /// </remarks>
        public override void Down()
        {
            // The two columns are dropped separately, so a failure on the second leaves the first
            // already removed.
            Delete.Column("Priority").FromTable("ITEM_JOBS");
            Delete.Column("UseBulkSender").FromTable("ITEM_JOBS_MAIL");
        }
    }
}
