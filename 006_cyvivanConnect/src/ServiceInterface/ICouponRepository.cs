/*
 * Declares reading, creating and spending coupons, and changing an order's payment method. Every
 * method works against the caller's IOrmLiteDbContext.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ICouponRepository
    {
        Coupon GetCoupon(IOrmLiteDbContext dbContext, string couponNumber);
        /// <summary>
        /// One of two overloads: this one works from an order, a detail and an attendant and
        /// returns a sequence, while the next builds a single coupon from an amount and a
        /// recipient.
        /// </summary>
        IEnumerable<Coupon> CreateCoupon(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail, InternalAttendant attendant);
        Coupon CreateCoupon(IOrmLiteDbContext dbContext, decimal amount, string recipient, string note, int belegId, GlobalId personId);
        void PayWithCoupons(IOrmLiteDbContext dbContext, InternalOrder order);
        void ChangePaymentMethod(IOrmLiteDbContext dbContext, InternalOrder order);
    }
}
