/*
 * Replaces the single SUBSCRIPTION text column of the push subscription table with four columns:
 * ENDPOINT, P256DH, AUTH and EXPIRATION_TIME. Up empties the table before changing any columns,
 * and Down empties it again before restoring SUBSCRIPTION, so stored subscriptions are lost in
 * both directions.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    [Migration(98, "Expand push subscription details to separate fields")]
    public class M98_ExpandPushSubscriptionDetailsBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            // Every row is deleted first because ENDPOINT, P256DH and AUTH are added as NOT NULL
            // without a default, which a table with rows would not accept. Old subscriptions are
            // not carried over.
            Delete.FromTable("ITEM_PUSH_SUBSCRIPTIONS").AllRows();

            Delete.Column("SUBSCRIPTION").FromTable("ITEM_PUSH_SUBSCRIPTIONS");

            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("ENDPOINT").Exists())
            {
                // ENDPOINT uses int.MaxValue as its length, like the dropped column. P256DH and
                // AUTH get fixed limits of 100 and 30 characters, so longer values would not fit.
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("ENDPOINT").AsAnsiString(int.MaxValue).NotNullable();
            }

            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("P256DH").Exists())
            {
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("P256DH").AsAnsiString(100).NotNullable();
            }

            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("AUTH").Exists())
            {
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("AUTH").AsAnsiString(30).NotNullable();
            }

            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("EXPIRATION_TIME").Exists())
            {
                // EXPIRATION_TIME is the only new column that is nullable.
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("EXPIRATION_TIME").AsDateTime().Nullable();
            }
        }

        public override void Down()
        {
            // As in Up, all rows are deleted first so the NOT NULL column below can be added.
            Delete.FromTable("ITEM_PUSH_SUBSCRIPTIONS").AllRows();

            if (!Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("SUBSCRIPTION").Exists())
            {
                Alter.Table("ITEM_PUSH_SUBSCRIPTIONS").AddColumn("SUBSCRIPTION").AsAnsiString(int.MaxValue).NotNullable();
            }

            // Each new column is dropped only if it is present, so Down also works when Up stopped
            // partway.
            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("ENDPOINT").Exists())
            {
                Delete.Column("ENDPOINT").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }

            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("P256DH").Exists())
            {
                Delete.Column("P256DH").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }

            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("AUTH").Exists())
            {
                Delete.Column("AUTH").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }

            if (Schema.Table("ITEM_PUSH_SUBSCRIPTIONS").Column("EXPIRATION_TIME").Exists())
            {
                Delete.Column("EXPIRATION_TIME").FromTable("ITEM_PUSH_SUBSCRIPTIONS");
            }
        }
    }
}
