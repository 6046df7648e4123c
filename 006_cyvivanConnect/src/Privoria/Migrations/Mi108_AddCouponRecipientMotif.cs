using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Adds columns receiver, motif to coupons
    /// </summary>
    [Migration(108, "Adds columns receiver, motif, dynamic to coupon")]
    public class Mi108_AddCouponRecipientMotif : Mi108_AddCouponRecipientMotifBase
    {
    }
}
