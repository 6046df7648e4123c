/*
 * Reply carrying the CourseDate list for the requested account, plus the inherited ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class GetUserAccountCourseDatesResponse : ResponseBase
    {
        [DataMember]
        public List<CourseDate> CourseDates { get; set; }
    }
}
