using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Lookup rules: when CourseIdList is set, every other parameter is ignored. Otherwise CourseId
    /// identifies the course, or else Semester and CourseNumber together do. The second route fills
    /// only CourseId from the path. CourseIdList holds plain strings, while CourseId is a GlobalId.
    /// ExplainStatus also returns courses that are not visible or not bookable, with the reason.
    /// </summary>
    [Route("/course/details")]
	[Route("/course/details/{CourseId}")]
    [DataContract]
    [Api("Request course details for single course")]
    [MqRequest("course", false, 60000, prefetchCount: 5)]
    public class GetCourseDetails : RequestBase<GetCourseDetailsResponse>
    {
        #region ModelInterface


        /// <summary>
        /// Id of course whose details shall be output.
        /// If none is given, courseNumber and semester is required
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseId", DataType = "String", Description = "Id of course whose details shall be output")]
        public GlobalId CourseId { set; get; }


        /// <summary>
        /// To find a course by course number and semester.
        /// If none is given, the courseId is required
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Semester", DataType = "String", Description = "Semester of course whose details shall be output")]
        public string Semester { set; get; }

        /// <summary>
        /// To find a course by course number and semester.
        /// If none is given, the courseId is required
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseNumber", DataType = "String", Description = "Number of course whose details shall be output")]
        public string CourseNumber { set; get; }


        #endregion


        #region RpcInterface

        /// <summary>
        /// If set, all other request parameters are ignored and the course details are output for all specified CourseIds.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseIdList", DataType = "List<String>", Description = "The course details are output for specified CourseIds")]
        public List<string> CourseIdList { set; get; }

        /// <summary>
        /// To output course in CourseDetails element even if course is NOT_VISIBLE or NOT_BOOKABLE
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExplainStatus", DataType = "boolean", Description = "Provide explanation as to why course is not bookable / visible")]
        public bool ExplainStatus { set; get; }

        #endregion

    }
}
