/*
 * Promotion tied to a course through ICourseReference, with CourseId kept out of serialization.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CoursePromotion : Promotion, ICourseReference
    {
        [IgnoreDataMember]
        public string CourseId { get; set; }
    }
}
