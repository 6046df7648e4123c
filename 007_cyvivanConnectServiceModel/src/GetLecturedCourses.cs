/*
 * Authenticated request for the courses a lecturer teaches, routed both with and without a
 * LecturerAccountId path segment. Results can be narrowed by an optional date window, a limit, an
 * extra course constraint and article types, and extra course fields are requested by name. The
 * reply is a list of CourseDetails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MessageQueue;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{ 
    [Api("Request list of all lectured courses")]
    [Route("/useraccounts/courses")]
    [Route("/useraccounts/courses/{LecturerAccountId}")]
    [DataContract]
    public class GetLecturedCourses : AuthenticatedRequest<GetLecturedCoursesResponse>
    {
        /// <summary>
        /// Nullable filters: null means the bound or limit was not supplied.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "From", IsRequired = false, Description = "Beschreibung", DataType = "DateTime?")]
        public DateTime? From { get; set; }

        [DataMember]
        [ApiMember(Name = "To", IsRequired = false, Description = "Beschreibung", DataType = "DateTime?")]
        public DateTime? To { get; set; }

        [DataMember]
        [ApiMember(Name = "Limit", IsRequired = false, Description = "Beschreibung", DataType = "int?")]
        public int? Limit { get; set; }

        [DataMember]
        [ApiMember(Name = "ExtraCourseConstraint", IsRequired = false, Description = "Beschreibung", DataType = "CourseConstraint")]
        public CourseConstraint ExtraCourseConstraint { get; set; }

        [DataMember]
        [ApiMember(Name = "ArticleTypes", IsRequired = false, Description = "Filter by given article types", DataType = "List<OrderDetailType>")]
        public List<OrderDetailType> ArticleTypes { get; set; }

        /// <summary>
        /// Field names are plain strings, so unknown names are not rejected here.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IncludeFields", IsRequired = true, Description = "List of extra course fields that should be returned.", DataType = "List<string>")]
        public List<string> IncludeFields { get; set; }
    }

    #region Responses



    [DataContract]
    public class GetLecturedCoursesResponse : ResponseBase
    {
        /// <summary>
        /// Remains null until a list is assigned.
        /// </summary>
        [DataMember]        
        public List<CourseDetails> Courses { get; set; }
    }



    #endregion
}
