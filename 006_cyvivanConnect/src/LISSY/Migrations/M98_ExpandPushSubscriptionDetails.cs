/*
 * Registers migration 98; the schema steps are inherited from the shared base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(98, "Expand push subscription details to separate fields")]
    public class M98_ExpandPushSubscriptionDetails : M98_ExpandPushSubscriptionDetailsBase
    {}
}
