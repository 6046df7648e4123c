/*
 * Optional item tied to a course through ICourseReference, with CourseId excluded from
 * serialization.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseOptionalItem : OptionalItem, ICourseReference
    {
        [IgnoreDataMember]
        public string CourseId { get; set; }
    }
}
