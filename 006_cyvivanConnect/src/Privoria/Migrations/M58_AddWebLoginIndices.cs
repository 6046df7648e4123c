using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add web login indices for fast login queries performance
    /// </summary>
    [Migration(58, "M58 AddWebLoginIndices")]
    public class M58_AddWebLoginIndices : Migration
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
            // The condition holds on Oracle when the table exists without the index, and is
            // otherwise true only if the sqlserver check finds a table named __!FAKE_TABLE!__.
            if ((IfDatabase("oracle").Schema.Table("WEB_WBLOGINS").Exists()
                 && !IfDatabase("oracle").Schema.Table("WEB_WBLOGINS").Index("IX_WEBWBLOGINS_LOGIN").Exists())
                 || IfDatabase("sqlserver").Schema.Table("__!FAKE_TABLE!__").Exists())
            {
                // The column name is the expression lower(LOGIN), which makes this a
                // function-based index on the lowercased login.
                Create.Index("IX_WEBWBLOGINS_LOGIN").OnTable("WEB_WBLOGINS")
                    .OnColumn("lower(LOGIN)").Ascending()
                    .OnColumn("id");
            }

            // Each of the following indices is guarded by an existence check, so a rerun skips any
            // index that is already there.
            if (!Schema.Table("ITEM_ATTS").Index("IX_ITEMATTS_ODID").Exists())
            {
                Create.Index("IX_ITEMATTS_ODID").OnTable("ITEM_ATTS")
                    .OnColumn("OrderDetailsId");
            }

            if (!Schema.Table("ITEM_ATTS").Index("IX_ITEMATTS_PERSONID").Exists())
            {
                Create.Index("IX_ITEMATTS_PERSONID").OnTable("ITEM_ATTS")
                    .OnColumn("PersonId");
            }

            if (!Schema.Table("ITEM_ATT2REG").Index("IX_ITEMATT2REG_ATTID").Exists())
            {
                Create.Index("IX_ITEMATT2REG_ATTID").OnTable("ITEM_ATT2REG")
                    .OnColumn("AttendantId");
            }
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
            // No need to do anything.
        }
    }
}
