/*
 * Creates three chat tables: ITEM_CHAT_CHANNELS, ITEM_CHAT_POSTS and ITEM_CHAT_CHANNEL_MEMBERS.
 * Each is created only if it does not yet exist, so rerunning Up skips tables already there. Every
 * table is described once as a TableBuilder lambda, and that same description is handed to
 * CreateTable for sqlserver and again for oracle. Posts and members get indexes on their channel
 * and user columns right after their table is created. The member table also gets an Oracle-only
 * sequence. Down is empty, so rolling back leaves the tables in place.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(93, "Create chat tables")]
    public class M93_AddItemChatEntitiesBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_CHAT_CHANNELS").Exists())
            {
                // The lambda only describes the table and runs when it is invoked, here through
                // CreateTable. ID defaults to a database-generated GUID, so inserts may leave it
                // out.
                TableBuilder tbCHAT_CHANNELS = (root, options) => root.Create.Table("ITEM_CHAT_CHANNELS")
                    .WithColumn("ID").AsGuid().PrimaryKey().WithDefault(SystemMethods.NewGuid)
                    .WithColumn("CREATED_AT").AsDateTime().Nullable()
                    .WithColumn("UPDATE_AT").AsDateTime().Nullable()
                    .WithColumn("DELETE_AT").AsDateTime().Nullable()
                    .WithColumn("TYPE").AsAnsiString(25).Nullable()
                    .WithColumn("NAME").AsAnsiString(100).Nullable()        // Channel name
                    .WithColumn("TOPIC").AsAnsiString(100).Nullable()       // Channel title
                    .WithColumn("TOPIC_ID").AsAnsiString(50).Nullable()     // ID of whatever entity topic it is for
                    .WithColumn("TOPIC_TYPE").AsAnsiString(10).Nullable()   // Type of entity it is for, ie event, shift etc...
                    .WithColumn("LAST_POST_AT").AsDateTime().Nullable()
                    .WithColumn("TOTAL_MSG_COUNT").AsInt32().Nullable()
                    ;

                CreateTable("sqlserver", tbCHAT_CHANNELS);
                CreateTable("oracle", tbCHAT_CHANNELS);
            }

            // The indexes are created inside this check, so they are added only together with a
            // new posts table and never a second time.
            if (!Schema.Table("ITEM_CHAT_POSTS").Exists())
            {
                TableBuilder tbCHAT_POSTS = (root, options) => root.Create.Table("ITEM_CHAT_POSTS")
                    .WithColumn("ID").AsGuid().PrimaryKey().WithDefault(SystemMethods.NewGuid)
                    .WithColumn("CREATED_AT").AsDateTime().Nullable()
                    .WithColumn("UPDATE_AT").AsDateTime().Nullable()
                    .WithColumn("DELETE_AT").AsDateTime().Nullable()
                    .WithColumn("USER_ID").AsAnsiString(50).Nullable()      // User, who posted the message
                    .WithColumn("USER_TYPE").AsAnsiString(10).Nullable()    // User type, ie member, applicant etc..
                    .WithColumn("CHANNEL_ID").AsGuid().Nullable()
                    .WithColumn("ROOT_ID").AsGuid().Nullable()
                    .WithColumn("PARENT_ID").AsGuid().Nullable()            // Parent ID
                    .WithColumn("MESSAGE").AsString(int.MaxValue).Nullable()
                    .WithColumn("TYPE").AsAnsiString(50).Nullable()         // System, Notifications and so on
                    ;
                CreateTable("sqlserver", tbCHAT_POSTS);

                CreateTable("oracle", tbCHAT_POSTS);

                Create.Index("IX_CHAT_P_CID")
                    .OnTable("ITEM_CHAT_POSTS")
                    .OnColumn("channel_id");

                Create.Index("IX_CHAT_P_UID")
                    .OnTable("ITEM_CHAT_POSTS")
                    .OnColumn("user_id");
            }

            if (!Schema.Table("ITEM_CHAT_CHANNEL_MEMBERS").Exists())
            {
                TableBuilder tbCHAT_CHANNEL_MEMBERS = (root, options) => root.Create.Table("ITEM_CHAT_CHANNEL_MEMBERS")
                    .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                    .WithColumn("CHANNEL_ID").AsGuid().NotNullable()      // Channel membership for
                    .WithColumn("USER_ID").AsAnsiString(50).NotNullable() // User id
                    .WithColumn("USER_TYPE").AsAnsiString(10).Nullable()  // User type, ie member, applicant etc..
                    .WithColumn("ROLES").AsAnsiString(100).Nullable()
                    .WithColumn("MSG_COUNT").AsInt32().Nullable()         // Message counter per user
                    .WithColumn("NOTIFY_PROPS").AsAnsiString(int.MaxValue).Nullable()
                    .WithColumn("LAST_VIEWED_AT").AsDateTime().Nullable()             // User has seen until...
                    .WithColumn("LAST_UPDATE_AT").AsDateTime().Nullable()
                    ;

                CreateTable("sqlserver", tbCHAT_CHANNEL_MEMBERS);

                CreateTable("oracle", tbCHAT_CHANNEL_MEMBERS);
                // IfDatabase limits this step to Oracle, so SQL Server gets no sequence.
                IfDatabase("oracle").Create.Sequence("ITEM_CHAT_C_M_ID_GEN");

                Create.Index("IX_CHAT_C_M_CID")
                    .OnTable("ITEM_CHAT_CHANNEL_MEMBERS")
                    .OnColumn("channel_id");

                Create.Index("IX_CHAT_C_M_UID")
                    .OnTable("ITEM_CHAT_CHANNEL_MEMBERS")
                    .OnColumn("user_id");
            }
        }

        public override void Down()
        {
        }
    }
}
