/*
 * Migration 73 creates ITEM_DOI, where each row holds a token, an identifier and type name for a
 * data context, optional large text for that context, and creation, expiry and modification times.
 * As with the other provider-split tables, SQL Server gets an identity ID, while Oracle gets a
 * plain key plus an ID_GEN sequence.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(73, "Add DOI Table")]
    public class M73_AddDoiTable : Migration
    {
        public override void Up()
        {
            IfDatabase("sqlserver").Create.Table("ITEM_DOI")
                .WithColumn("ID").AsInt64().PrimaryKey().Identity()
                .WithColumn("TOKEN").AsAnsiString(50).Nullable()
                .WithColumn("DATA_CONTEXT_ID").AsString(50).NotNullable()
                .WithColumn("DATA_CONTEXT_TYPE").AsString(250).NotNullable()
                .WithColumn("DATA_CONTEXT").AsString(int.MaxValue).Nullable()
                .WithColumn("CREATED_AT").AsDateTime().NotNullable()
                .WithColumn("EXPIRES_AT").AsDateTime().NotNullable()
                .WithColumn("MODIFIED_AT").AsDateTime().Nullable();

            IfDatabase("oracle").Create.Table("ITEM_DOI")
                .WithColumn("ID").AsInt64().PrimaryKey()
                .WithColumn("TOKEN").AsAnsiString(50).Nullable()
                .WithColumn("DATA_CONTEXT_ID").AsString(50).NotNullable()
                .WithColumn("DATA_CONTEXT_TYPE").AsString(250).NotNullable()
                .WithColumn("DATA_CONTEXT").AsString(int.MaxValue).Nullable()
                .WithColumn("CREATED_AT").AsDateTime().NotNullable()
                .WithColumn("EXPIRES_AT").AsDateTime().NotNullable()
                .WithColumn("MODIFIED_AT").AsDateTime().Nullable();

            IfDatabase("oracle").Create.Sequence("ITEM_DOI_ID_GEN");
        }

        public override void Down()
        {
            // Checking for the table first lets the rollback succeed even when the table is
            // already gone.
            if (Schema.Table("ITEM_DOI").Exists())
            {
                Delete.Table("ITEM_DOI");
            }
            IfDatabase("oracle").Delete.Sequence("ITEM_DOI_ID_GEN");
        }
    }
}
