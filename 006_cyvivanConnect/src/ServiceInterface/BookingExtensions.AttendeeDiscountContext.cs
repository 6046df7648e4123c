/*
 * Groups an order detail, one attendee, the applied discount info and a remaining absolute
 * discount amount into one private object nested in BookingExtensions; the first three are fixed
 * at construction.
 */
namespace cyvivan.Connect.ServiceInterface
{
    using ServiceModel;
    public static partial class BookingExtensions
    {

        private class AttendeeDiscountContext
        {
            public AttendeeDiscountContext(InternalOrderDetail orderdetail, InternalAttendant attendee, AppliedDiscountInfo discountInfo, decimal remainingAbsoluteDiscount)
            {
                OrderDetail = orderdetail;
                Attendee = attendee;
                DiscountInfo = discountInfo;
                RemainingAbsoluteDiscount = remainingAbsoluteDiscount;
            }
            public InternalOrderDetail OrderDetail { get; }
            public InternalAttendant Attendee { get; }

            public AppliedDiscountInfo DiscountInfo { get; }

            /// <summary>
            /// The only settable property, so the remaining amount can change after construction.
            /// </summary>
            public decimal RemainingAbsoluteDiscount { get; set; }

        }
    }
}
