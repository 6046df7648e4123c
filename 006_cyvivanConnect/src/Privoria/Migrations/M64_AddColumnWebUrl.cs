using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add column url for items in the shop export to
    /// </summary>
    [Migration(64, "Add coulmn url in item_web_changes")]
    public class M64_AddColumnWebUrl : Migration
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
            // The column is nullable, so rows that already exist need no value and stay valid.
            Alter.Table("ITEM_WEB_CHANGES")
                .AddColumn("URL").AsString(512).Nullable();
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
            // Down drops the column together with any URLs stored in it.
            Delete.Column("URL").FromTable("ITEM_WEB_CHANGES");
        }
    }
}
