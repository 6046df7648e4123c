/*
 * Response to a GetCourseDetails request, returning a list of course detail objects and, through
 * IHasExecutionStats, optional execution statistics.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract()]
    public class GetCourseDetailsResponse : ResponseBase, IHasExecutionStats
    {
        #region RpcInterface

        /// <summary>
        /// The API docs list this member as CourseDetails, while the data contract uses the
        /// property name CourseList.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseDetails", Description = "Course details object", DataType = "CourseDetails")]
        public List<CourseDetails> CourseList { set; get; }


        #region IHasExecutionStats

        /// <summary>
        /// Virtual, so derived responses can override it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExecutionStats", Description = "Execution statistics for request. Have to be enabled by setting debug=true on request.", DataType = "QueryExecutionStats")]
        public virtual QueryExecutionStats ExecutionStats { get; set; }

        #endregion

        #endregion
    }
}
