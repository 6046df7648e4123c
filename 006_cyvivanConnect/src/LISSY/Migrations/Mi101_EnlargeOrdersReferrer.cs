/*
 * Registers migration 101; all of its schema steps are inherited from the base.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(101, "Enlarge referrer field on ITEM_ORDERS")]
    public class Mi101_EnlargeOrdersReferrer : Mi101_EnlargeOrdersReferrerBase
    { }
}
