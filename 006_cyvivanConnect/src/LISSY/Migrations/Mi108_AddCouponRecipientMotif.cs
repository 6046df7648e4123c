/*
 * Registers migration 108, taking all of its schema changes from the shared base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(108, "Adds columns receiver, motif, dynamic to coupon")]
    public class Mi108_AddCouponRecipientMotif : Mi108_AddCouponRecipientMotifBase
    {} // Mi108_AddCouponRecipientMotif
}
