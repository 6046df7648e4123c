/*
 * Data contract for a course date that adds execution and billing state, lesson units and time,
 * the lecturer assignment and the billing mode, so a dated session can be serialized for billing.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class BillableCourseDate : CourseDate
    {
        [DataMember]
        public ExecutionState ExecutionState { get; set; }

        [DataMember]
        public BillingState BillingState { get; set; }

        [DataMember]
        public double? LessonUnits { get; set; }

        [DataMember]
        public int? LessonTime { get; set; }

        [DataMember]
        public string ChangeMessage { get; set; }

        [DataMember]
        public int LecturerAssignmentId { get; set; }

        [DataMember]
        public string ConfirmationRecipient { get; set; }

        [DataMember]
        public CourseBillingMode CourseBillingMode { get; set; }

        /// <summary>
        /// Prints only the inherited StartDate and EndDate, for example "Date:" followed by both
        /// values joined by a hyphen.
        /// </summary>
        public override string ToString() => $"Date:{StartDate}-{EndDate}";
    }
}
