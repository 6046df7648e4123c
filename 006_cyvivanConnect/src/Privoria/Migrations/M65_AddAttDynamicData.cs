using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add Att DynamicData column
    /// </summary>
    [Migration(65, "Add att dynamic data")]
    public class M65_AddAttDynamicData : Migration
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
            // AsString with int.MaxValue requests the largest text type each database offers
            // instead of a fixed length.
            Alter.Table("ITEM_ATTS")
                .AddColumn("DynamicData").AsString(int.MaxValue).Nullable();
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
            // Down drops the column, and any data stored in it is lost.
            Delete.Column("DynamicData").FromTable("ITEM_ATTS");
        }
    }
}
