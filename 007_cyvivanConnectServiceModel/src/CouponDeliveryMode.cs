/*
 * Plain enum; SeperateMailPerCoupon is value 0 and the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum CouponDeliveryMode { 
        SeperateMailPerCoupon,
        NoSeperateMail
    }
}
