/*
 * Pairs a course with a DbChangeAction; only the action is serialized, and CourseId stays local.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseDbChangeAction : ICourseReference
    {
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }


    }
}
