/*
 * Request for a lecturer's billable courses, optionally narrowed by CourseId, and a response that
 * pairs the BillableCourse list with InternalReportFilter entries. SubmitBillingRequest declares
 * the same two route templates.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Courses;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request list of all billable courses")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/billable/courses/{LecturerAccountId}")]
    [DataContract]
    public class GetBillableCourses : AuthenticatedRequest<GetBillableCoursesResponse>
    {
        /// <summary>
        /// LecturerAccountId is nullable: the second route fills it from the path, and the first
        /// leaves it null unless it is sent in the body or query string.
        /// </summary>
        [DataMember]
        [ApiMember(DataType = "string", Name = "LecturerAccountId", IsRequired = true, Description = "Beschreibung")]
        public GlobalId? LecturerAccountId { get; set; }
        
        [DataMember]
        [ApiMember(DataType = "GlobalId?", Name = "CourseId", IsRequired = false, Description = "CourseId")]
        public GlobalId? CourseId { get; set; }
    }

    [DataContract]
    public class GetBillableCoursesResponse : ResponseBase
    {
        [DataMember]
        public List<BillableCourse> BillableCourses { get; set; }

        [DataMember]
        public List<InternalReportFilter> DynamicReportData { get; set; }
    }
}
