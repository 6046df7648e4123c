/*
 * Request that needs no session and asks whether a coupon is valid. The second route can carry
 * both CouponNumber and CouponCode as path segments.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Check, if coupon is valid.")]
    [Route("/booking/validate/coupon")]
    [Route("/booking/validate/coupon/{CouponNumber}/{CouponCode}")]
    [DataContract]
    [MqRequest("order", false, 60000, 1)]
    public class ValidateCoupon : RequestBase<ValidateCouponResponse>
    {
        [DataMember]
        public string CouponNumber { get; set; }

        [DataMember]
        public string CouponCode { get; set; }
    }
}
