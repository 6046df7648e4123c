/*
 * Creates two tables when they are absent: one for per-user settings kept by group, and one for
 * push subscriptions. Each table is defined once in a TableBuilder, passed to CreateTable for
 * sqlserver and then oracle, and followed by an Oracle-only sequence and an index. The two tables
 * are checked separately, so a rerun skips whichever one already exists.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(96, "Add Tables for user options and push subscriptions")]
    public class M96_AddPushSubAndOptionEntitiesBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            // The sequence and index sit inside this check, so they are created only along with a
            // new table.
            if (!Schema.Table("ITEM_USER_SETTINGS").Exists())
            {
                var createTable = new TableBuilder((root, options) => root.Create.Table("ITEM_USER_SETTINGS")
                    .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                    .WithColumn("USER_ID").AsInt64().NotNullable()
                    .WithColumn("USER_TYPE").AsAnsiString(10).NotNullable()
                    .WithColumn("SETTINGS_GROUP").AsAnsiString(50).NotNullable()
                    .WithColumn("SETTINGS").AsAnsiString(int.MaxValue).NotNullable()
                    .WithColumn("CREATED_AT").AsDateTime().NotNullable()
                    .WithColumn("UPDATED_AT").AsDateTime().Nullable());

                CreateTable("sqlserver", createTable);
                CreateTable("oracle", createTable);
                
                IfDatabase("oracle")
                    .Create.Sequence("ITEM_USER_SET_ID_GEN");
                    
                // Unique over USER_ID, USER_TYPE and SETTINGS_GROUP: user 5 of one type may hold
                // groups A and B, but not two rows for group A.
                Create.Index("IX_USER_SET_UID").OnTable("ITEM_USER_SETTINGS")
                    .OnColumn("USER_ID").Ascending()
                    .OnColumn("USER_TYPE").Ascending()
                    .OnColumn("SETTINGS_GROUP").Unique();
            }
        
            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Exists())
            {
                // USER_ID is nullable here, so a subscription can exist without a user.
                var createTable = new TableBuilder((root, options) => root.Create.Table("ITEM_PUSH_SUBSCRIPTIONS")
                    .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                    .WithColumn("USER_ID").AsInt64().Nullable()
                    .WithColumn("USER_TYPE").AsAnsiString(10).NotNullable()
                    .WithColumn("SUBSCRIPTION").AsAnsiString(int.MaxValue).NotNullable()
                    .WithColumn("CREATED_AT").AsDateTime().NotNullable());

                CreateTable("sqlserver", createTable);
                CreateTable("oracle", createTable);
                
                IfDatabase("oracle")
                    .Create.Sequence("ITEM_PUSH_SUB_ID_GEN");
                    
                // This index is not unique, so one user and type may hold several subscriptions.
                Create.Index("IX_PUSH_SUB_UID").OnTable("ITEM_PUSH_SUBSCRIPTIONS")
                    .OnColumn("USER_ID").Ascending()
                    .OnColumn("USER_TYPE");
            }
        }

        public override void Down()
        {
        }
    }
}
