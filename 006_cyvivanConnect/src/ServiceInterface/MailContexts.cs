/*
 * Holds the data objects handed to mail generation, one class per kind of message, plus a helper
 * that builds file paths. Many classes are [DataContract] types, so only their [DataMember]
 * properties are serialized; their [IgnoreDataMember] properties are computed on each read from
 * serialized ones, such as a person taken from a UserAccount or a course id taken from a Course.
 * Interfaces such as IHasCourses, ICourseReference and IHasDynamicReportData let shared code read
 * different contexts the same way. The SetUserAccount overrides pass an order's user account down
 * to its order detail and attendant. PathProvider builds folder paths under a root directory,
 * optionally grouped by year, month or type, and returns a unique file path inside them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

#endregion

namespace cyvivan.Connect.ServiceInterface
{
    #region Testing

    /// <summary>
    /// Carries several orders at once; every single-value member (Order, userAccount, UserId,
    /// UserAccountPerson) reads only the first order, while AllCourses gathers courses from all of
    /// them.
    /// </summary>
    public class BookingConfirmationPortalOverviewMailContext 
        : MailContextBase
        , ICanSetUserAccount
        , IHasOrdersContext
        , IHasCourses
        , IHasHighlightCourses
        , IHasUserId
        , IHasDynamicReportData
    {
        /// <summary>
        /// Null when Orders is null or empty, because the null-conditional stops before
        /// FirstOrDefault on a null list and FirstOrDefault returns null on an empty one.
        /// </summary>
        public InternalOrder Order { get { return Orders?.FirstOrDefault(); } }

        public List<InternalOrder> Orders { get; set; }
        public string Tan { get; set; }

        /// <summary>
        /// Explicit interface implementation, so it can only be read through an IHasCourses
        /// reference. It returns null when Orders is null but an empty list when Orders is empty. A
        /// course booked in two orders appears twice, because nothing removes duplicates.
        /// </summary>
        IEnumerable<CourseDetails> IHasCourses.AllCourses 
        { 
            get
            {
                if (Orders != null)
                {
                    var courses = new List<CourseDetails>();

                    foreach (var order in Orders)
                    {
                        foreach (var o in order.GetOrderDetails(true, true))
                        {
                            courses.Add(o.Course);
                        }
                    }

                    return courses;
                }

                return null;
            }
        }

        public List<CourseDetails> HighlightCourses{ get; set; }
        
        public UserAccount userAccount 
        {
            get 
            { 
                if(Orders != null) return Orders.FirstOrDefault()?.UserAccount;

                return null;
            } 
        }

        public string UserId
        {
            get
            {
                // The FirstOrDefault check makes the following First() call safe: an empty list or
                // a null first element returns null instead of throwing.
                if (Orders != null && Orders.FirstOrDefault() != null) return Orders.First().UserAccountId.LocalId;
                return null;
            }
        }

        public Person UserAccountPerson
        {
            get
            {
                if(Orders == null) return null;
                return Orders.FirstOrDefault()?.UserAccountPerson;
            }
        }
            
        /// <summary>
        /// Virtual so that derived contexts can replace it. Here each order that has a UserAccount
        /// gets its own SetUserAccount call, and orders without one are skipped.
        /// </summary>
        public virtual void SetUserAccount()
        {
            if(Orders != null)
            {
                foreach(var o in Orders.Where(o => o.UserAccount != null))
                {
                    o.SetUserAccount();
                }
            }
        }

        /// <summary>
        /// Satisfies IHasDynamicReportData, the same way as in BillingRequestMailContext.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> DynamicReportData { get; set; }
    }
    #endregion

    #region User Management
    
    [DataContract]
    public class UserAccountChangedMailContext 
        : MailContextBase
    {
        [DataMember]
        public UserAccount UserAccount { get; set; }

        [DataMember]
        public string ChangeActions { get; set; }

        [IgnoreDataMember]
        public List<CourseDetails> HighlightCourses { get; set; }

        /// <summary>
        /// Not serialized; it is worked out again from UserAccount each time it is read, including
        /// after deserialization.
        /// </summary>
        [IgnoreDataMember]
        public Person UserAccountPerson { get { return UserAccount.GetUserAccountPerson(); } }
    }

    [DataContract]
    public class LecturerApprovedDocumentMailContext : MailContextBase
    {
        [DataMember]
        public Lecturer Lecturer { get; set; }

        [DataMember]
        public string FilePath { get; set; }
            
        [DataMember]
        public string FileName { get; set; }

    }

    [DataContract]
    public class LecturerAccountChangedMailContext 
        : MailContextBase
    {
        [DataMember]
        public LecturerAccount LecturerAccount { get; set; }

        [DataMember]
        public List<OrderProtocol> ChangedData { get; set; }

        [DataMember]
        public bool ProfileImageChanged { get; set; }

        [DataMember]
        public string ProfileImagePath { get; set; }

        /// <summary>
        /// Same pattern as UserAccountChangedMailContext, but it uses the generic overload so the
        /// person comes back typed as Lecturer.
        /// </summary>
        [IgnoreDataMember]
        public Lecturer LecturerAccountPerson { get { return LecturerAccount.GetUserAccountPerson<Lecturer>(); } }

    }

    [DataContract]
    public class AddUserAttachmentMailContext : MailContextBase
    {
        [DataMember]
        public string PersonId { get; set; }

        [DataMember]
        public string Purpose { get; set; }
    }

    [DataContract]
    public class ResetPasswordMailContext : MailContextBase
    {
        [DataMember]
        public bool NewRecord { get; set; }

        [DataMember]
        public UserAccount UserAccount { get; set; }

        [DataMember]
        public string Link { get; set; }

        [IgnoreDataMember]
        public Person UserAccountPerson { get { return UserAccount.GetUserAccountPerson(); } }

        [DataMember]
        public IDictionary<string, object> DynamicData { get; set; }
    }

    [DataContract]
    public class ResetLecturerPasswordMailContext
        : MailContextBase
    {
        [DataMember] 
        public string Link { get; set; }

        [DataMember]
        public Person LecturerPerson { get; set; }
    }

    [DataContract]
    public class RegistrationCancellationMailContext : MailContextBase
    {
        [DataMember]
        public InternalOrder VirtualOrder { get; set; }

        [DataMember]
        public CourseDetails Course { get; set; }

        [DataMember]
        public InternalAttendant Attendee { get; set; }

        /// <summary>
        /// Finds the entry in the account's PersonList whose PersonId equals the attendee's. It is
        /// null when UserAccount or PersonList is null, or when no entry matches.
        /// </summary>
        [IgnoreDataMember]
        public Person Person { get { return UserAccount?.PersonList?.Where(p => p.PersonId == Attendee.PersonId).FirstOrDefault(); } }

        [DataMember]
        public UserAccount UserAccount { get; set; }

        [IgnoreDataMember]
        public Person UserAccountPerson 
        { 
            get
            {
                // The null guard makes this property return null for a context without an account,
                // rather than calling GetUserAccountPerson on null.
                if(UserAccount == null) return null;
                return UserAccount.GetUserAccountPerson();
            }
        }

        [DataMember]
        public decimal OutStandingFees { get; set; }

        [DataMember]
        public string Note { get; set; }
    }

    #endregion

    #region Order Management

    [DataContract]
    public class OrderXmlMailContext 
        : MailContextBase
    {
        [DataMember]
        public string Content {get; set;}
    }

    [DataContract]
    public class NewsletterDOIMailContext 
        : MailContextBase
    {
        [DataMember]
        public string Link {get; set;}

        [DataMember]
        public string Salutation {get; set;}

        [DataMember]
        public Person UserAccountPerson { get; set;}
    }


    [DataContract]
    public class DeleteUserAccountMailContext 
        : MailContextBase
    {
        [DataMember]
        public string UserEmail {get; set;}

        [DataMember]
        public string UserFirstName {get; set;}

        [DataMember]
        public string UserLastName {get; set;}

        [DataMember]
        public string PersonNumber {get; set;}

        [DataMember]
        public bool DeletedWeblogin {get; set;}
    }

    [DataContract]
    public class ResetBranchPasswordMailContext 
        : MailContextBase
    {
        [DataMember]
        public string Link { get; set; }
    }

    [DataContract]
    public class OrderStatisticsMailContext 
        : MailContextBase
    {
        [DataMember]
        public DateTime? FromDate {get; set;}
        
        [DataMember]
        public DateTime? ToDate {get; set;}

        [DataMember]
        public DateTime? FromDateLast {get; set;}

        [DataMember]
        public DateTime? ToDateLast {get; set;}

        [DataMember]
        public OrderNumbers Current {get; set;}

        [DataMember]
        public OrderNumbers Last {get; set;}

        [DataMember]
        public IntervalType Interval {get;set;}
    }

    [DataContract]
    public class OrderDetailsConfirmationContext
        : BookingConfirmationMailContext
        , IHasOrderDetailContext
        , IHasOrderContext
    {
        [DataMember]
        public InternalOrderDetail OrderDetail {get; set;}

        /// <summary>
        /// Does nothing unless both Order and Order.UserAccount exist. The order is updated first,
        /// then the detail receives the same account object as the order.
        /// </summary>
        public override void SetUserAccount()
        {
            if(Order != null && Order.UserAccount != null)
            {
                Order.SetUserAccount();
                OrderDetail.SetUserAccount(Order.UserAccount);
            }
        }
    }

    [DataContract]
    public class AttendantConfirmationContext
        : OrderDetailsConfirmationContext
    {
        [DataMember]
        public InternalAttendant Attendant {get; set;}

        /// <summary>
        /// Repeats the parent's two steps instead of calling base, then also hands the order's
        /// account to Attendant. Any change to the parent's steps has to be copied here.
        /// </summary>
        public override void SetUserAccount()
        {
            if(Order != null && Order.UserAccount != null)
            {
                Order.SetUserAccount();
                OrderDetail.SetUserAccount(Order.UserAccount);
                Attendant.SetUserAccount(Order.UserAccount);
            }
        }
    }

    [DataContract]
    public class InternalRegistrationContext
        : AttendantConfirmationContext
    {
        [DataMember]
        public string InternalId {get; set;}
    }

    [DataContract]
    public class CouponDetailsConfirmationContext
        : AttendantConfirmationContext
    {
        [DataMember]
        public Coupon Coupon { get; set; }
    }

    [DataContract]
    public class BalanceToCouponConversionContext
        : MailContextBase
    {
        [DataMember]
        public Coupon Coupon { get; set; }

        [DataMember]
        public string CourseId {get; set;}

        [DataMember]
        public UserAccount UserAccount { get; set; }
        
        /// <summary>
        /// The setter is internal, so code outside this assembly can read Amount but cannot assign
        /// it.
        /// </summary>
        [DataMember]
        public decimal Amount {get; internal set;}

        [DataMember]
        public int InternalRegistrationId { get; set; }

        /// <summary>
        /// Converts the account's Id with ToInt on every read. Only UserAccount is serialized, not
        /// the number.
        /// </summary>
        [IgnoreDataMember]
        public int UserId { get { return UserAccount.Id.ToInt(); } }

        [IgnoreDataMember]
        public Person Person { get { return UserAccount.GetUserAccountPerson(); } }
    }

    [DataContract]
    public class WaitingListNotificationContext 
        : BookingConfirmationMailContext
        , IHasOrderDetailContext
        , IHasOrderContext
    {
        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Computed, not stored: it returns the first detail of Order whose CourseId compares equal
        /// (with ==) to this context's CourseId. It is null when there is no order, the order has
        /// no details, or no detail matches.
        /// </summary>
        [IgnoreDataMember]
        public InternalOrderDetail OrderDetail
        {
            get
            {
                if (Order != null && Order.OrderDetails != null)
                {
                    return Order.OrderDetails.FirstOrDefault(od => od.CourseId == CourseId);
                }

                return null;
            }
        }
    }

    #endregion

    #region Course Management

    [DataContract]
    public class CourseRequestMailContext 
        : MailContextBase
        , ICourseReference
    {
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public RequestedCourse RequestedCourse { get; set; }

        [DataMember]
        public CourseDetails Course { get; set; }

        [DataMember]
        public Person Company { get; set; }

        [DataMember]
        public Person ContactPerson { get; set; }

        [DataMember]
        public Lecturer Lecturer { get; set; }

        [DataMember]
        public List<Person> Attendees { get; set; }

        /// <summary>
        /// Returns 0 instead of throwing when AllLecturers has not been set.
        /// </summary>
        [IgnoreDataMember]
        public int NotifiedLecturers { get { return AllLecturers == null ? 0 : AllLecturers.Count; } }

        [DataMember]
        public List<Lecturer> AllLecturers { get; set; }

        [DataMember]
        public List<OrderProtocol> Protocols { get; set;}

        /// <summary>
        /// Null when no Course is attached. The same rule holds for the CourseId of
        /// LecturerApplicationMailContext and V2GRequestCourseDataContext.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get {
            if(Course == null) return null;
            return Course.CourseId;
        }}

    }

    [DataContract]
    public class LecturerApplicationMailContext
        : MailContextBase
        , ICourseReference
    {
        [DataMember]
        public Lecturer Lecturer { get; set; }

        [DataMember]
        public CourseDetails Course { get; set; }

        [IgnoreDataMember]
        public string CourseId { get {
            if(Course == null) return null;
            return Course.CourseId;
        }}
    }

    public class V2GRequestCourseDataContext 
        : MailContextBase
        , ICourseReference
    {
        [DataMember]
        public string VendorName { get; set; }

        [DataMember]
        public long VendorId { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public CourseDetails Course { get; set; }

        [IgnoreDataMember]
        public string CourseId { get {
            if(Course == null) return null;
            return Course.CourseId;
        }}
    }

    [DataContract]
    public class BillingRequestMailContext
        : MailContextBase
        , IHasDynamicReportData
    {
        [DataMember]
        public Lecturer Lecturer { get; set; }

        [DataMember]
        public BankAccount LecturerBank { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        public string CourseNumber { get; set; }

        [DataMember]
        public string BillingFrom { get; set; }

        [DataMember]
        public string BillingTo { get; set; }

        [DataMember]
        public BillingResult BillingResult { get; set; }

        [DataMember]
        public LecturerAssignmentFees LecturerAssignmentFees { get; set; }

        [DataMember]
        public DateTime SubmittedAt { get; set; }

        [DataMember]
        public string ConfirmationNote { get; set; }

        [DataMember]
        public string ConfirmationState { get; set; }

        [DataMember]
        public List<BillableCourseDate> BillableDates { get; set; }

        [DataMember]
        public string ConfirmationToken { get; set; }

        [DataMember]
        public bool BillingExecuted { get; set; }

        [DataMember]
        public string InternalNote { get; set; }

        [DataMember]
        public BillableCourse BillableCourse { get; set; }

        [DataMember]
        public Dictionary<string, object> DynamicReportData { get; set; }
    }
    
    #endregion

    /// <summary>
    /// Adds no members. It exists so that this kind of mail has its own context type while
    /// inheriting all of BookingConfirmationMailContext.
    /// </summary>
    public class ConfirmReservationContext : BookingConfirmationMailContext {}

    /// <summary>
    /// Adds no members. It inherits the full attendant/order-detail context and its SetUserAccount
    /// chain from InternalRegistrationContext.
    /// </summary>
    public class VirtualAttendantMailContext : InternalRegistrationContext {}


    public class GeneralMailContext : MailContextBase
    {
        public string Subject { get; set; }

        public string Body { get; set; }
    }


    public class RequestMandateDataContext : MailContextBase
    {
        public Person UserPerson { get; set; }

        public BankAccount Bank { get; set; }

        public Person AccountHolder { get; set; }
    }

/// <summary>
/// Resolves where a file is stored. The folder comes from the root directory given to the
/// constructor, the caller's subdirectories and a grouping strategy; the final name is made unique.
/// </summary>
public class PathProvider : IPathProvider
    {
        private readonly string _rootDirectory;

        public PathProvider(string rootDir)
        {
            _rootDirectory = rootDir;
        }

        /// <summary>
        /// Grouping strategies add folders after the caller's subdirectories. Example:
        /// subDirectories {"docs"} with GroupByType and type "pdf" gives {"docs","pdf"}. Union also
        /// drops repeats: {"a","a"} becomes {"a"} under any grouped strategy, but stays as given
        /// under None. If the caller already passes the current year, GroupByYear adds nothing.
        /// </summary>
        public string GetPath(string filename, PathStrategy strategy, string type, params string[] subDirectories)
        {
            switch (strategy)
            {
                case PathStrategy.None:
                    return CreatePath(filename, subDirectories);

                case PathStrategy.GroupByMonth:
                    // Month is written without zero padding, so the first month becomes folder
                    // "1", not "01". Year comes first, so folders nest as year then month.
                    var dirs = new[] {DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString()};
                    return CreatePath(filename, subDirectories.Union(dirs).ToArray());

                case PathStrategy.GroupByType:
                    // When type is null, Union still adds the null as a final element, and it is
                    // passed on to PathHelper.GetSubFolder.
                    return CreatePath(filename, subDirectories.Union(new[] {type}).ToArray());

                case PathStrategy.GroupByYear:
                    return CreatePath(filename, subDirectories.Union(new[] {DateTime.Now.Year.ToString()}).ToArray());

                default:
                    // Reached by a PathStrategy value that none of the four cases names, for
                    // example an integer cast to the enum.
                    throw new NotSupportedException();

            }
        }

        /// <summary>
        /// Requires at least one subdirectory, since subDirectories[0] is read without a length
        /// check. The grouped strategies always add at least one element, but None passes the
        /// caller's array through unchanged.
        /// </summary>
        private string CreatePath(string fileName, params string[] subDirectories)
        {
            string subfolder;

            // Only the first entry decides the base. If it is not rooted, the folders go under
            // _rootDirectory; if it is rooted, the root directory given to the constructor is
            // ignored.
            if (!PathHelper.IsRootedPath(subDirectories[0], true))
                subfolder = PathHelper.GetSubFolder(false, _rootDirectory, subDirectories);
            else
                subfolder = PathHelper.GetSubFolder(false, subDirectories);

            // The file name first goes through ClearFileName with an empty second argument and is
            // then combined with the folder. What is returned is the result of GenerateUniquePath,
            // not the combined path itself.
            return PathHelper.GenerateUniquePath(Path.Combine(subfolder, PathHelper.ClearFileName(fileName, "")));
        }
    }
}
