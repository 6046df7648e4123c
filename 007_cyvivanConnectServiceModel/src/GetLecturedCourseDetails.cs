/*
 * Request for the details of one lectured course, keyed by CourseId and answered with a
 * CourseDetails object.
 */
#region

using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Courses;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request get details lectured course")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/courses/{LecturerAccountId}/{CourseId}")]
    [DataContract]
    public class GetLecturedCourseDetails : AuthenticatedRequest<GetLecturedCourseDetailsResponse>
    {
        /// <summary>
        /// ApiMember marks CourseId optional, but it is also a path segment in the second route
        /// template, so that route always fills it.
        /// </summary>
        [DataMember]
        [ApiMember(DataType = "GlobalId", Name = "CourseId", IsRequired = false, Description = "Beschreibung")]
        public GlobalId CourseId { get; set; }
    }

    [DataContract]
    public class GetLecturedCourseDetailsResponse : ResponseBase
    {
        [DataMember]
        public CourseDetails Course { get; set; }
    }
}
