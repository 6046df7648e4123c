/*
 * Defines a request with no parameters for the details of a randomly chosen course. It is routed
 * over HTTP and on the CourseAdditional queue channel with retries allowed up to five times. The
 * response carries the CourseDetails plus query execution stats.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Request random course details. Can be used for testing purposes.
    /// </summary>
    [DataContract]
    [Route("/course/details/random")]
    [MqRequest(ChannelNames.CourseAdditional, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Request random course details. Can be used for testing purposes.")]
    public class GetRandomCourseDetails : RequestBase<GetRandomCourseDetailsResponse>
    {
    }

    /// <summary>
    /// Satisfies IHasExecutionStats through the ExecutionStats property.
    /// </summary>
    [DataContract]
    public class GetRandomCourseDetailsResponse : ResponseBase, IHasExecutionStats
    {
        /// <summary>
        /// Course Details od random course
        /// </summary>
        [DataMember, ApiMember(Name = "CourseDetails", DataType = "CourseDetails", Description = "Course details object")]
        public CourseDetails CourseDetails { get; set; }

        /// <summary>
        /// ApiMember documents this as Stats, but DataMember has no Name, so it serializes as
        /// ExecutionStats.
        /// </summary>
        [DataMember, ApiMember(Name = "Stats", DataType = "QueryExecutionStats", Description = "Execution stats")]
        public QueryExecutionStats ExecutionStats { get; set; }
    }
}
