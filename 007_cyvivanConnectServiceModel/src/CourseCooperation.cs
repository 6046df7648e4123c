/*
 * Data contract describing a course's tie to a master vendor's course, with cooperation status, a
 * hash code and the course's modification date.
 */
using System;
using System.Runtime.Serialization;


namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CourseCooperation :  ICourseReference
    {
        /// <summary>
        /// Ignored by the serializer, so it never travels in the contract.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public long MasterVendorId { get; set; }

        [DataMember]
        public string MasterCourseId { get; set; }

        [DataMember]
        public CooperationStatus CooperationStatus { get; set; }

        [DataMember]
        public int? HashCode { get; set; }

        [DataMember]
        public DateTime? CourseModifiedDate { get; set; }
    }
}
