using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Add course web exclusive submodule assoc, combos etc <see cref="ItemWebChangesSub"/>
    /// </summary>
    [Migration(66, "Add ITEM_WEB_CHANGES_SUB")]
    public class M66_AddItemWebChangesSubModules : Migration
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
            // SQL Server gets an identity key, while the Oracle table below has no ID column at
            // all and only a separate sequence, so inserts must not assume the same column set on
            // both databases.
            IfDatabase("sqlserver").Create.Table("ITEM_WEB_CHANGES_SUB")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("EXPORTTARGET").AsInt32().NotNullable()
                .WithColumn("TABLENAME").AsString(50).NotNullable()
                .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                .WithColumn("SUBMODULE_ID") .AsString(20).Nullable()
                .WithColumn("SUBMODULE_COURSE_ID").AsString(20).NotNullable();

            // The Oracle branch repeats the column list without ID; keep both lists in step when
            // adding or changing columns.
            IfDatabase("oracle").Create.Table("ITEM_WEB_CHANGES_SUB")
                .WithColumn("EXPORTTARGET").AsInt32().NotNullable()
                .WithColumn("TABLENAME").AsString(50).NotNullable()
                .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                .WithColumn("SUBMODULE_ID").AsString(20).Nullable()
                .WithColumn("SUBMODULE_COURSE_ID").AsString(20).NotNullable();
            // The sequence is created on its own and is not tied to any column here, so any use of
            // it has to happen in the inserting code.
            IfDatabase("oracle").Create.Sequence("ITEM_WEB_CHANGES_SUB_ID_GEN");

            // The existence check lets the index step pass if the index is already there, so a
            // rerun does not fail at this point.
            if (!Schema.Table("ITEM_WEB_CHANGES_SUB").Index("ITEM_WEB_CHANGES_SUB_MID").Exists())
            {
                Create.Index("ITEM_WEB_CHANGES_SUB_MID").OnTable("ITEM_WEB_CHANGES_SUB")
                .OnColumn("EXPORTTARGET").Ascending()
                .OnColumn("TABLENAME").Ascending()
                .OnColumn("MAINMODULE_ID").Ascending();
            }

            // Rows in a global temporary table are private to each session, and ON COMMIT PRESERVE
            // ROWS keeps them until the session ends rather than clearing them at each commit.
            IfDatabase("oracle").Execute.Sql(@"CREATE GLOBAL TEMPORARY TABLE ITEM_TEMP_EXPORT_FULL
                                                (COURSE_ID VARCHAR2(20))  ON COMMIT PRESERVE ROWS");
            IfDatabase("oracle").Execute.Sql(@"CREATE INDEX IX_ITEM_TEMP_EXPORT_FULL_ID ON ITEM_TEMP_EXPORT_FULL (COURSE_ID)");

            // This column set matches the computed modules table plus SHOW_SUB, without an ID.
            IfDatabase("oracle").Execute.Sql(@"CREATE GLOBAL TEMPORARY TABLE ITEM_TEMP_EXPORT_SUBDATA(MAINMODULE_ID VARCHAR2(20 CHAR) NOT NULL ENABLE, COURSE_ID NVARCHAR2(20), 
                                                MODULE_TYPE NVARCHAR2(50) NOT NULL ENABLE, SUBMODULE_ID NVARCHAR2(20) NOT NULL ENABLE, SUBMODULE_NAME NVARCHAR2(100) NOT NULL ENABLE, 
                                                PICK_MIN NUMBER(10,0), PICK_MAX NUMBER(10,0), SHOW_SUB NUMBER(1,0))");
            IfDatabase("oracle").Execute.Sql("CREATE INDEX IX_ITEM_TEMP_EXPORT_SUBDATA_ID ON ITEM_TEMP_EXPORT_SUBDATA (MAINMODULE_ID, COURSE_ID)");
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
            // Down removes the main table and, on Oracle, its sequence and the two temporary
            // tables.
            if (Schema.Table("ITEM_WEB_CHANGES_SUB").Exists())
            {
                Delete.Table("ITEM_WEB_CHANGES_SUB");
            }
            IfDatabase("oracle").Delete.Sequence("ITEM_WEB_CHANGES_SUB_ID_GEN");
            IfDatabase("oracle").Execute.Sql("DROP TABLE ITEM_TEMP_EXPORT_FULL");
            IfDatabase("oracle").Execute.Sql("DROP TABLE ITEM_TEMP_EXPORT_SUBDATA");
        }
    }
}
