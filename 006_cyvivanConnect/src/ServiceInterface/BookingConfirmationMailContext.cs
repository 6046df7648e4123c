/*
 * Mail context for a booking confirmation that carries the order and exposes its courses, user id
 * and report data through the mail interfaces it implements. Only members marked DataMember take
 * part in data contract serialization, so HighlightCourses and UserId are not written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface;

[DataContract]
public class BookingConfirmationMailContext
    : MailContextBase
        , ICanSetUserAccount
        , IHasOrderContext
        , IHasCourses
        , IHasHighlightCourses
        , IHasUserId
        , IHasDynamicReportData
{
    /// <summary>
    /// Gets or sets the <see cref="IOrder"/>.
    /// </summary>
    [DataMember]
    public InternalOrder Order { get; set; }

    [IgnoreDataMember]
    public List<CourseDetails> HighlightCourses { get; set; }

    [IgnoreDataMember]
    public string UserId => Order?.UserAccountId.LocalId;

    [DataMember]
    public Dictionary<string, object> DynamicReportData { get; set; }

    [DataMember]
    public bool IsOnlySubAttendee { get; set; }

    IEnumerable<CourseDetails> IHasCourses.AllCourses
    {
        get
        {
            // With no order the sequence is empty, and order details without a course are skipped.
            if (Order != null)
            {
                foreach (var orderDetail in Order.GetOrderDetails(true, true))
                {
                    if (orderDetail.Course != null)
                    {
                        yield return orderDetail.Course;
                    }
                }
            }
        }
    }

    public virtual void SetUserAccount()
    {
        // Delegates to the order only when both the order and its user account are present;
        // otherwise the context is left unchanged.
        if (Order != null && Order.UserAccount != null)
        {
            Order.SetUserAccount();
        }
    }
}
