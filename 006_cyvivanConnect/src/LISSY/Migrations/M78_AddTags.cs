/*
 * Creates OBJ2TAG at version 78, pairing an integer SID with tag text and indexing SID; both steps
 * are skipped when the table already exists.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(78, "Add tags.")]
    public class M78_AddTags : Migration {

        public override void Up() {

            if (!Schema.Table("OBJ2TAG").Exists()) {
                Create.Table("OBJ2TAG")
                    .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                    .WithColumn("SID").AsInt32().NotNullable()
                    .WithColumn("TAG").AsString(50).NotNullable();
                Create.Index("IX_OBJ2TAG_SID").OnTable("OBJ2TAG")
                    .OnColumn("SID");
            }
        }

        public override void Down() {
        }
    }
}
