/*
 * Reply carrying the Coupon from the validation, plus the inherited ResponseStatus.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class ValidateCouponResponse : ResponseBase
	{
		[DataMember]
		public Coupon Coupon { get; set; }
	}
}
