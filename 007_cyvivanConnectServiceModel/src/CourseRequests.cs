/*
 * Messages for requesting a new course and for a lecturer applying to teach it, both on the
 * "order" queue with the same MqRequest arguments. CourseRequest bundles a RequestedCourse, the
 * company and contact person, the attendee list, and two URL templates. Its response returns the
 * resulting CourseDetails together with a RequestId string. AssignLecturer ties a lecturer to a
 * course through the course id, the request id and a token.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api ("Request for course (Northwind's translator feature)")]
    [Route ("/course/requests/create")]
    [DataContract]
    [MqRequest ("order", false, 60000, 1)]
    public class CourseRequest : RequestBase<CourseRequestResponse>
    {
        [DataMember]
        [ApiMember (Name = "RequestedCourse", IsRequired = true, Description = "Requested course details, e.g. information regarding contents, dates, etc.", DataType = "RequestedCourse")]
        public RequestedCourse RequestedCourse { get; set; }

        /// <summary>
        /// The company is typed as Person, the same type used for the contact person and the
        /// attendees.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Company", IsRequired = true, Description = "Company", DataType = "Person")]
        public Person Company { get; set; }

        /// <summary>
        /// The ApiMember name "RequestedBy" only labels the API docs. With no Name on [DataMember],
        /// the serialized member name is ContactPerson.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "RequestedBy", IsRequired = true, Description = "Course was requested by the following person", DataType = "Person")]
        public Person ContactPerson { get; set; }

        [DataMember]
        [ApiMember (Name = "Attendees", IsRequired = true, Description = "List of attendees", DataType = "List<Person>")]
        public List<Person> Attendees { get; set; }

        /// <summary>
        /// Two separate templates are carried: a private one described as for the lecturer and a
        /// public one for a public link.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "UrlTemplatePrivate", IsRequired = true, Description = "Url template for lecturer", DataType = "string")]
        public string UrlTemplatePrivate { get; set; }

        [DataMember]
        [ApiMember (Name = "UrlTemplatePublic", IsRequired = true, Description = "Url template for public link", DataType = "string")]
        public string UrlTemplatePublic { get; set; }
    }
    
    [DataContract]
    public class CourseRequestResponse : ResponseBase
    {
        [DataMember]
        [ApiMember (Name = "Course", IsRequired = true, Description = "Course details for requested course", DataType = "CourseDetails")]
        public CourseDetails Course { get; set; }

        /// <summary>
        /// RequestId is a string described as a GUID; AssignLecturer later takes the same value in
        /// its RequestId field.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "RequestId", IsRequired = true, Description = "Request id (GUID)", DataType = "string")]
        public string RequestId { get; set; }
    }

    /// <summary>
    /// Free text and structured data sit side by side: Dates is a list of CourseDate while
    /// DatesDetails is free text. Qualifications are given both as a list of ids and as a list of
    /// Qualification objects.
    /// </summary>
    [DataContract]
    public class RequestedCourse
    {
        [DataMember]
        [ApiMember (Name = "Title", IsRequired = true, Description = "Course title", DataType = "string")]
        public string Title { get; set; }

        [DataMember]
        [ApiMember (Name = "Summary", IsRequired = true, Description = "Summary", DataType = "string")]
        public string Summary { get; set; }

        [DataMember]
        [ApiMember (Name = "Notes", IsRequired = true, Description = "Additional notes", DataType = "string")]
        public string Notes { get; set; }

        [DataMember]
        [ApiMember (Name = "VenueDetails", IsRequired = true, Description = "Venue specific information", DataType = "string")]
        public string VenueDetails { get; set; }

        [DataMember]
        [ApiMember (Name = "Dates", IsRequired = true, Description = "List of dates", DataType = "List<CourseDate>")]
        public List<CourseDate> Dates { get; set; }

        [DataMember]
        [ApiMember (Name = "DatesDetails", IsRequired = true, Description = "Date specific information", DataType = "string")]
        public string DatesDetails { get; set; }

        [DataMember]
        [ApiMember (Name = "LecturerQualificationIds", IsRequired = true, Description = "List of lecturer qualification ids", DataType = "List<GlobalId>")]
        public List<GlobalId> LecturerQualificationIds { get; set; }

        [DataMember]
        [ApiMember (Name = "Qualifications", IsRequired = true, Description = "List of lecturer qualification", DataType = "List<Qualification>")]
        public List<Qualification> Qualifications { get; set; }
    }

    /// <summary>
    /// Identifies the course by GlobalId and also by the request id string. Token and LecturerId
    /// complete the application.
    /// </summary>
    [Api ("Apply to become course lecturer.")]
    [Route ("/course/requests/assignLecturer")]
    [DataContract]
    [MqRequest ("order", false, 60000, 1)]
    public class AssignLecturer : RequestBase<AssignLecturerResponse>
    {
        [DataMember]
        [ApiMember (Name = "CourseId", IsRequired = true, Description = "Course id", DataType = "string")]
        public GlobalId CourseId { get; set; }

        /// <summary>
        /// The serialized member name is RequestId, taken from the property, because [DataMember]
        /// sets no Name; the ApiMember Name affects only the docs.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "CourseId", IsRequired = true, Description = "Course request id", DataType = "string")]
        public string RequestId { get; set; }

        [DataMember]
        [ApiMember (Name = "Token", IsRequired = true, Description = "Security token", DataType = "string")]
        public string Token { get; set; }

        [DataMember]
        [ApiMember (Name = "LecturerId", IsRequired = true, Description = "Beschreibung", DataType = "string")]
        public GlobalId LecturerId { get; set; }
    }
}
