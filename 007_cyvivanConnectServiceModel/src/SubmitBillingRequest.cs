/*
 * A lecturer's billing submission for one course. It names the course, the billed course dates, a
 * free-form report data map, an internal note and an optional bank account, and gets back an empty
 * response. It declares the same two route templates as GetBillableCourses, whose response lists
 * BillableCourse entries and report filters.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Courses;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Submit list of all billable courses")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/billable/courses/{LecturerAccountId}")]
    [DataContract]
    public class SubmitBillingRequest : AuthenticatedRequest<SubmitBillingRequestResponse>
    {
        /// <summary>
        /// Only LecturerAccountId appears in a route template. CourseId appears in neither, so it
        /// always comes from the body or the query string.
        /// </summary>
        [DataMember]
        [ApiMember(DataType = "GlobalId", Name = "LecturerAccountId", IsRequired = true, Description = "Beschreibung")]
        public GlobalId? LecturerAccountId { get; set; }

        [DataMember]
        [ApiMember(DataType = "GlobalId", Name = "CourseId", IsRequired = true, Description = "Beschreibung")]
        public GlobalId CourseId { get; set; }

        [DataMember]
        [ApiMember(DataType = "List<BillableCourseDate>", Name = "BilledCourseDates", IsRequired = false, Description = "BilledCourseDates")]
        public List<BillableCourseDate> BilledCourseDates { get; set; }

        /// <summary>
        /// Report data travels as an untyped string-to-object map, whereas
        /// GetBillableCoursesResponse sends DynamicReportData as a list of InternalReportFilter.
        /// </summary>
        [DataMember]
        [ApiMember(DataType = "Dictionary<string, object>", Name = "DynamicReportData", IsRequired = false, Description = "DynamicReportData")]
        public Dictionary<string, object> DynamicReportData { get; set; }

        [DataMember]
        [ApiMember(DataType = "string", Name = "InternalNote", IsRequired = false, Description = "InternalNote")]
        public string InternalNote { get; set; }

        [DataMember]
        [ApiMember(DataType = "int?", Name = "BankAccountId", IsRequired = false, Description = "Preferred bank account for billing request (only for BillingMode.Mail)")]
        public int? BankAccountId { get; set; }
    }

    [DataContract]
    public class SubmitBillingRequestResponse : ResponseBase
    {
    }
}
