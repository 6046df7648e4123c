/*
 * Data contract recording a report's constraint on a course: report id and tag plus an error code
 * and message, linked through a CourseId that is not serialized.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseReportConstraint : ICourseReference
    {
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public string ReportId { get; set; }

        [DataMember]
        public string ReportTag { get; set; }

        [DataMember]
        public string ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
