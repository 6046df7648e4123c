/*
 * Describes a conditional course lookup. The request holds a named query, its parameters, a list
 * of preconditions and options for evaluating course status. The response returns a list of course
 * details. CourseQueryParam and CourseQueryPrecondition are plain classes without DataContract
 * attributes. A precondition bundles its own parameters, a set of named references, optional
 * custom SQL and a message for when it fails.
 */
using ServiceStack;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Perform local course search with preconditions, e.g. search course by access code.")]
    [MqRequest("course", false, 15000, PriorityClass.MedHigh)]
    [Route("/course/conditional")]
    [DataContract]
    public class ConditionalCourseLookup : RequestBase<ConditionalCourseLookupResponse>
    {
        [DataMember]
        [ApiMember(Name = ("Name"), DataType = "string", Description = "Name", IsRequired = true)]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = ("Parameters"), DataType = "List<QueryParam>", Description = "List of parameters for conditional query", IsRequired = true)]
        public List<CourseQueryParam> Parameters { get; set; }

        [DataMember]
        [ApiMember(Name = ("PreConditions"), DataType = "List<QueryPrecondition>", Description = "List of preconditions", IsRequired = true)]
        public List<CourseQueryPrecondition> Preconditions { get; set; }

        [DataMember]
        [ApiMember(Name = ("Options"), DataType = "CourseStatusProcessingOptions", Description = "Options to customize evaluation of course status", IsRequired = true)]
        public CourseStatusProcessingOptions Options { get; set; }
    }

    [DataContract]
    public class ConditionalCourseLookupResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = ("CourseDetails"), DataType = "List<CourseDetails>", Description = "Course details", IsRequired = true)]
        public List<CourseDetails> CourseDetails { get; set; }
    }

    /// <summary>
    /// One query parameter, made of a name, an untyped value and an optional hint about the
    /// operator.
    /// </summary>
    public class CourseQueryParam
    {
        public string Name { get; set; }
        /// <summary>
        /// Typed as object, so any value fits and its concrete type after transport depends on the
        /// serializer that reads it.
        /// </summary>
        public object Value { get; set; }
        public string OperatorHint { get; set; }
    }

    public class CourseQueryPrecondition
    {
        public string Name { get; set; }
        /// <summary>
        /// Raw SQL text carried in the request. Together with Parameters and ParamRefs it defines
        /// one precondition.
        /// </summary>
        public string CustomSql { get; set; }
        public CourseQueryParam[] Parameters { get; set; }
        public string[] ParamRefs { get; set; }
        /// <summary>
        /// Text tied to this precondition for the case where it is not met.
        /// </summary>
        public string FailureMessage { get; set; }
    }
}
