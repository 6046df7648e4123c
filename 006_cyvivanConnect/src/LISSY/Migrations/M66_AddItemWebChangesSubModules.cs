/*
 * At version 66, and on SQL Server only, creates ITEM_WEB_CHANGES_SUB with an identity key and a
 * composite lookup index; on any database it also indexes KURS.MODUL_ID, while Down drops only the
 * new table.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations {

    [Migration(66, "Add ITEM_WEB_CHANGES_SUB")]
    public class M66_AddItemWebChangesSubModules : Migration {

        public override void Up() {
            IfDatabase("sqlserver").Create.Table("ITEM_WEB_CHANGES_SUB")
                    .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                    .WithColumn("EXPORTTARGET").AsInt32().NotNullable()
                    .WithColumn("TABLENAME").AsString(50).NotNullable()
                    .WithColumn("MAINMODULE_ID").AsAnsiString(20).NotNullable()
                    .WithColumn("SUBMODULE_ID").AsString(20).Nullable()
                    .WithColumn("SUBMODULE_COURSE_ID").AsString(20).NotNullable();

            // The index orders EXPORTTARGET, TABLENAME and MAINMODULE_ID in that sequence, so
            // lookups that filter on a leading prefix of these columns can use it.
            if (!Schema.Table("ITEM_WEB_CHANGES_SUB").Index("ITEM_WEB_CHANGES_SUB_MID").Exists())
                IfDatabase("sqlserver").Create.Index("ITEM_WEB_CHANGES_SUB_MID").OnTable("ITEM_WEB_CHANGES_SUB")
                    .OnColumn("EXPORTTARGET").Ascending()
                    .OnColumn("TABLENAME").Ascending()
                    .OnColumn("MAINMODULE_ID").Ascending();

            // This step has no IfDatabase guard, so unlike the table and index above it runs on
            // every database type.
            if (!Schema.Table("KURS").Index("IX_KURS_MODULE_ID").Exists())
                Create.Index("IX_KURS_MODULE_ID").OnTable("KURS")
                .OnColumn("MODUL_ID").Ascending();
        }

        public override void Down() {
            if (Schema.Table("ITEM_WEB_CHANGES_SUB").Exists())
                Delete.Table("ITEM_WEB_CHANGES_SUB");
        }
    }
}
