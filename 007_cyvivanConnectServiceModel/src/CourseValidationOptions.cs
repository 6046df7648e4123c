/*
 * Ties validation options to a course; Id and CourseId are marked ignored, and ValidationOption
 * has no DataMember attribute.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseValidationOptions : ICourseReference
    {
        [IgnoreDataMember]
        public string Id { get; set; }

        [IgnoreDataMember]
        public string CourseId { get; set; }

        public ValidationOptions ValidationOption { get; set; }
    }
}
