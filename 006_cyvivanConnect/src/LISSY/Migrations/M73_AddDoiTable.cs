/*
 * Creates ITEM_DOI at version 73, holding a token, a context id and type, optional context text,
 * and creation, expiry and modification times; Down drops the table if present.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(73, "Add DOI Table")]
    public class M73_AddDoiTable : Migration {
        public override void Up() {
            Create.Table("ITEM_DOI")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("TOKEN").AsAnsiString(50).Nullable()
                .WithColumn("DATA_CONTEXT_ID").AsString(50).NotNullable()
                .WithColumn("DATA_CONTEXT_TYPE").AsString(250).NotNullable()
                .WithColumn("DATA_CONTEXT").AsString(Int32.MaxValue).Nullable()
                .WithColumn("CREATED_AT").AsDateTime().NotNullable()
                .WithColumn("EXPIRES_AT").AsDateTime().NotNullable()
                .WithColumn("MODIFIED_AT").AsDateTime().Nullable();

        }

        public override void Down() {
            if (Schema.Table("ITEM_DOI").Exists())
                Delete.Table("ITEM_DOI");

        }
    }
}
