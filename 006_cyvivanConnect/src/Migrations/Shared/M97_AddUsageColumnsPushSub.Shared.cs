/*
 * Adds two nullable timestamp columns, LAST_ACTIVITY_AT and LAST_NOTIFICATION_AT, to the push
 * subscription table, and Down drops them again.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(97, "Add usage columns to push subscription")]
    public class M97_AddUsageColumnsPushSubBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            // Each column is checked on its own, so a partly applied run adds only the missing
            // one. Because the columns are nullable, existing rows get no value and need none.
            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("LAST_ACTIVITY_AT").Exists())
            {
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("LAST_ACTIVITY_AT").AsDateTime().Nullable();
            }
            
            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("LAST_NOTIFICATION_AT").Exists())
            {
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("LAST_NOTIFICATION_AT").AsDateTime().Nullable();
            }
        }
        public override void Down()
        {
            // Down deletes only columns that exist, so it can run after a partial Up.
            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("LAST_ACTIVITY_AT").Exists())
            {
                Delete.Column("LAST_ACTIVITY_AT").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }
            
            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("LAST_NOTIFICATION_AT").Exists())
            {
                Delete.Column("LAST_NOTIFICATION_AT").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }
        }
    }
}
