/*
 * Registers migration 98 with FluentMigrator, after 97; its Up and Down steps come from the
 * inherited base class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(98, "Expand push subscription details to separate fields")]
    public class M98_ExpandPushSubscriptionDetails : M98_ExpandPushSubscriptionDetailsBase
    {
    }
}
