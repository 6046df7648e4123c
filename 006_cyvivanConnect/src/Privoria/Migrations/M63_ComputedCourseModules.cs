using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add local computed course modules table for sub module assoc
    /// </summary>
    [Migration(63, "Computed course modules")]
    public class M63_ComputedCourseModules : Migration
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
            // On SQL Server the database generates ID through identity.
            IfDatabase("sqlserver").Create.Table("ITEM_COMPUTED_MODULES")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                .WithColumn("COURSE_ID").AsAnsiString(20).Nullable()
                .WithColumn("MODULE_TYPE").AsString(50).NotNullable()
                .WithColumn("SUBMODULE_ID").AsString(20).NotNullable()
                .WithColumn("SUBMODULE_NAME").AsString(100).NotNullable()
                .WithColumn("PICK_MIN").AsInt32().Nullable()
                .WithColumn("PICK_MAX").AsInt32().Nullable();

            // Oracle's ID is a primary key without identity, so inserts must supply ID values
            // themselves.
            IfDatabase("oracle").Create.Table("ITEM_COMPUTED_MODULES")
                .WithColumn("ID").AsInt64().PrimaryKey()
                .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                .WithColumn("COURSE_ID").AsAnsiString(20).Nullable()
                .WithColumn("MODULE_TYPE").AsString(50).NotNullable()
                .WithColumn("SUBMODULE_ID").AsString(20).NotNullable()
                .WithColumn("SUBMODULE_NAME").AsString(100).NotNullable()
                .WithColumn("PICK_MIN").AsInt32().Nullable()
                .WithColumn("PICK_MAX").AsInt32().Nullable();
            // The sequence is only created here and is not linked to the ID column.
            IfDatabase("oracle").Create.Sequence("ITEM_COMPUTED_MODULES_ID_GEN");

            // The guard skips creating the index when it already exists, so the step can run again
            // without failing.
            if (!Schema.Table("ITEM_COMPUTED_MODULES").Index("IX_ITEM_COMPUTED_MODULES_MID").Exists())
            {
                Create.Index("IX_ITEM_COMPUTED_MODULES_MID").OnTable("ITEM_COMPUTED_MODULES")
                .OnColumn("MAINMODULE_ID");
            }

            if (!Schema.Table("ITEM_COMPUTED_MODULES").Index("IX_ITEM_COMPUTED_MODULES_CID").Exists())
            {
                Create.Index("IX_ITEM_COMPUTED_MODULES_CID").OnTable("ITEM_COMPUTED_MODULES")
                .OnColumn("COURSE_ID");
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
            // Down drops the table and, on Oracle, its sequence.
            if (Schema.Table("ITEM_COMPUTED_MODULES").Exists())
            {
                Delete.Table("ITEM_COMPUTED_MODULES");
            }
            IfDatabase("oracle").Delete.Sequence("ITEM_COMPUTED_MODULES_ID_GEN");
        }
    }
}
