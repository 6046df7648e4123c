/*
 * Adds a nullable boolean NOTIFY_BY_MAIL column to ITEM_CHAT_POSTS and drops it on rollback. Both
 * directions check the live schema first, so running either one twice changes nothing further.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M95_AddChatNotifyByMailBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_CHAT_POSTS").Column("NOTIFY_BY_MAIL").Exists())
                Alter.Table("ITEM_CHAT_POSTS").AddColumn("NOTIFY_BY_MAIL").AsBoolean().Nullable();
        }

        public override void Down()
        {
            if (Schema.Table("ITEM_CHAT_POSTS").Column("NOTIFY_BY_MAIL").Exists())
                Delete.Column("NOTIFY_BY_MAIL").FromTable("ITEM_CHAT_POSTS");
        }
    }
}
