/*
 * Defines a request with no parameters for the id of a randomly chosen course, sent over HTTP or
 * on the CourseAdditional queue channel with up to five retries. The response returns that id as a
 * GlobalId together with query execution stats.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Request random course id. Can be used for testing purposes.
    /// </summary>
    [DataContract]
    [Route("/course/id/random")]
    [MqRequest(ChannelNames.CourseAdditional, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Request random course details. Can be used for testing purposes.")]
    public class GetRandomCourseId : RequestBase<GetRandomCourseIdResponse>
    {
    }

    /// <summary>
    /// Implements IHasExecutionStats through ExecutionStats, in the same shape as
    /// GetRandomCourseDetailsResponse.
    /// </summary>
    [DataContract]
    public class GetRandomCourseIdResponse : ResponseBase, IHasExecutionStats
    {
        /// <summary>
        /// Id of random course
        /// </summary>
        [DataMember, ApiMember(Name = "CourseId", DataType = "string", Description = "Id of random course")]
        public GlobalId CourseId { get; set; }

        /// <summary>
        /// Documented under the API name Stats, while DataMember without a Name keeps the
        /// serialized name ExecutionStats.
        /// </summary>
        [DataMember, ApiMember(Name = "Stats", DataType = "QueryExecutionStats", Description = "Execution stats")]
        public QueryExecutionStats ExecutionStats { get; set; }
    }
}
