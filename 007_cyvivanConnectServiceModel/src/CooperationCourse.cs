/*
 * Messages and table rows for cooperation courses, in which a course is shared between vendors.
 * Request DTOs cover asking for a course, importing and publishing it, processing master
 * registrations, change notifications, and importing or exporting registrations. The two one-way
 * messages use the "etc_oneway" queue. The two ApiRpcRequestBase messages use the "requests"
 * queue, and the rest use "course". CourseSaveOptions is a plain options object with no data
 * contract. CooperationCourse, CooperationCourseAttendee and CooperationVendor map to the
 * ITEM_V2G_* tables; each declares constants for its table name and id sequence name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    [Api ("external vendor requests cooperation course")]
    [Route ("/staff/courses/cooperation/request")]
    [DataContract]
    [MqRequest ("course", false, 15000, 5)]
    public class RequestCooperationCourse : RequestBase<RequestCooperationCourseResponse>
    {
        [DataMember]
        public long VendorId { get; set; }

        [DataMember]
        public string VendorName { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public class RequestCooperationCourseResponse : ResponseBase
    {
    }

    [Api ("Imports cooperation course of another cyvivan")]
    [DataContract]
    [MqRequest ("course", false, 15000, 5)]
    public class ImportCooperationCourse : RequestBase<ImportCooperationCourseResponse>
    {
        [DataMember]
        public CourseDetails Course { get; set; }

        [DataMember]
        public string CourseNumber { get; set; }

        [DataMember]
        public bool Visible { get; set; }

        [DataMember]
        public DateTime? VisibleFrom { get; set; }
        
        [DataMember]
        public DateTime? VisibleTo { get; set; }

        [DataMember]
        public string Period { get; set; }

        [DataMember]
        public long MasterVendorId { get; set; }

        [DataMember]
        public List<CooperationParticipant> CooperationParticipants { get; set; }
    }

    [DataContract]
    public class ImportCooperationCourseResponse : ResponseBase
    {
        /// <summary>
        /// Returns a single participant, even though the request can carry a list of them.
        /// </summary>
        [DataMember]
        public CooperationParticipant CooperationParticipant { get; set; }
    }

    [Api ("Publishes Cooperations course")]
    [DataContract]
    [MqRequest ("course", false, 15000, 5)]
    public class PublishCooperationCourse : AuthenticatedRequest<PublishCooperationCourseResponse>
    {
        [DataMember]
        public GlobalId CourseId { get; set; }
    }

    [DataContract]
    public class PublishCooperationCourseResponse : ResponseBase
    {
        [DataMember]
        public CooperationParticipant CooperationParticipant { get; set; }
    }

    [Api ("Imports master registrations from api (initiated by api)")]
    [DataContract]
    [MqRequest ("etc_oneway", true, 15000, 1)]
    public class ProcessMasterCourseRegistrations : RequestBase<ProcessMasterCourseRegistrationsResponse>
    {
        [DataMember]
        public List<CooperationParticipant> CooperationParticipants { get; set; }
    }

    [DataContract]
    public class ProcessMasterCourseRegistrationsResponse : ResponseBase
    {
    }

    [Api ("API notifys about courses with updated course data")]
    [DataContract]
    [MqRequest ("etc_oneway", true, 15000, 1)]
    public class NotifyCooperationCourseChanges : RequestBase<NotifyCooperationCourseChangesResponse>
    {
        [DataMember]
        public List<GlobalId> CourseIds { get; set; }
    }

    [DataContract]
    public class NotifyCooperationCourseChangesResponse : ResponseBase
    {
    }

    [Api ("Imports registration counts from subscribed courses from api (initiated by ws)")]
    [DataContract]
    [MqRequest ("requests", false, 0, 5)]
    public class ImportUpdatedCooperationCourseRegistrationCounts : ApiRpcRequestBase<ImportUpdatedCooperationCourseRegistrationCountsResponse>, ICancellableRequest
    {
        [DataMember]
        public ExportType ExportType { get; set; }

        [DataMember]
        public DateTime? LastRegistrationImportAt { get; set; }

        [DataMember]
        public bool IncludeRegistrations { get; set; }

        [DataMember]
        public bool IncludeCourseChanges { get; set; }

        [DataMember]
        public List<GlobalId> CourseIds { get; set; }

        /// <summary>
        /// Marked [IgnoreDataMember], so the token never crosses the wire and has to be set on the
        /// receiving side.
        /// </summary>
        [IgnoreDataMember]
        public System.Threading.CancellationToken CancellationToken { get; set; }
    }

    [DataContract]
    public class ImportUpdatedCooperationCourseRegistrationCountsResponse : ImportApiResponseBase
    {
        /// <summary>
        /// Participants and course details come back in separate lists, next to whatever
        /// ImportApiResponseBase adds.
        /// </summary>
        [DataMember]
        public List<CooperationParticipant> CooperationParticipants { get; set; }

        [DataMember]
        public List<CourseDetails> Courses { get; set; }
    }

    [Api ("Export local registrations for cooperation courses (initiated by ws)")]
    [DataContract]
    [MqRequest ("requests", false, 0, 5)]
    public class ExportLocalCooperationRegstrations : ApiRpcRequestBase<ExportLocalCooperationRegstrationsResponse>
    {
        [DataMember]
        public ExportType ExportType { get; set; }

        [DataMember]
        public List<CooperationParticipant> CooperationParticipants { get; set; }
    }

    [DataContract]
    public class ExportLocalCooperationRegstrationsResponse : ImportApiResponseBase
    {
        [DataMember]
        public int ExportedParticipants { get; set; }
    }

    /// <summary>
    /// Has no [DataContract], so it is not a message and is passed as an ordinary object. The
    /// parameterless constructor leaves every bool false and OrgId and MasterCourseNumber null.
    /// </summary>
    public class CourseSaveOptions
    {
        public CourseSaveOptions ()
        {
        }

        /// <summary>
        /// With ignoreAll true, all nine Ignore* flags are set, while NoCreate, OrgId and
        /// MasterCourseNumber keep their defaults. With false, the result is the same as the
        /// parameterless constructor. Any new Ignore* property has to be added to this block, or
        /// ignoreAll would leave it false.
        /// </summary>
        public CourseSaveOptions (bool ignoreAll)
        {
            if (ignoreAll) {
                IgnoreWeb = true;
                IgnoreContent = true;
                IgnoreCategories = true;
                IgnoreTags = true;
                IgnoreDates = true;
                IgnoreFees = true;
                IgnoreExtraFields = true;
                IgnoreLecturer = true;
                IgnoreVenues = true;
            }
        }

        public GlobalId OrgId { get; set; }

        public string MasterCourseNumber { get; set; }

        public bool NoCreate { get; set; }

        public bool IgnoreWeb { get; set; }

        public bool IgnoreContent { get; set; }

        public bool IgnoreCategories { get; set; }

        public bool IgnoreTags { get; set; }

        public bool IgnoreDates { get; set; }

        public bool IgnoreFees { get; set; }

        public bool IgnoreExtraFields { get; set; }

        public bool IgnoreLecturer { get; set; }

        public bool IgnoreVenues { get; set; }
    }

    [Api ("item_v2g_courses")]
    [DataContract]
    [Alias ("ITEM_V2G_COURSES")]
    public class CooperationCourse
    {
        public const string TABLE_NAME = "ITEM_V2G_COURSES";
        public const string ID_SEQ_NAME = "ITEM_V2G_COURSES_ID_GEN";

        /// <summary>
        /// Declared with [AutoIncrement] only. The ID_SEQ_NAME constant is not attached to this
        /// property by any attribute.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "Id", DataType = "int", Description = "Id", IsRequired = true)]
        [AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        [ApiMember (Name = "MasterCourseId", DataType = "string", Description = "MasterCourseId (globalId)", IsRequired = true)]
        public string MasterCourseId { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseId", DataType = "string", Description = "Local CourseId", IsRequired = true)]
        public string CourseId { get; set; }

        /// <summary>
        /// Declared as long, so vendor ids here have the same type as CooperationVendor.VendorId
        /// and the request messages.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "MasterVendorId", DataType = "int", Description = "MasterVendorId", IsRequired = true)]
        public long MasterVendorId { get; set; }

        /// <summary>
        /// LastRegistrationImportAt and CourseHash are nullable, so a row can exist before either
        /// has a value. HasCourseUpdates is a plain bool that defaults to false.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "LastRegistrationImportAt", DataType = "DateTime?", Description = "LastRegistrationImportAt", IsRequired = true)]
        public DateTime? LastRegistrationImportAt { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseHash", DataType = "int?", Description = "Master course hash", IsRequired = true)]
        public int? CourseHash { get; set; }

        [DataMember]
        [ApiMember (Name = "HasCourseUpdates", DataType = "bool", Description = "HasCourseUpdates", IsRequired = true)]
        public bool HasCourseUpdates { get; set; }

        [DataMember]
        [ApiMember (Name = "MasterShare", DataType = "int?", Description = "MasterShare", IsRequired = true)]
        public int? MasterShare { get; set; }
    }

    [Api ("item_v2g_atts")]
    [DataContract]
    [Alias ("ITEM_V2G_ATTS")]
    public class CooperationCourseAttendee
    {
        public const string TABLE_NAME = "ITEM_V2G_ATTS";
        public const string ID_SEQ_NAME = "ITEM_V2G_ATTS_ID_GEN";

        [DataMember]
        [ApiMember (Name = "Id", DataType = "int", Description = "Id", IsRequired = true)]
        [AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        [ApiMember (Name = "ExternalRegistrationId", DataType = "string", Description = "ExternalRegistrationId", IsRequired = true)]
        public string ExternalRegistrationId { get; set; }

        [DataMember]
        [ApiMember (Name = "ExternalPersonId", DataType = "string", Description = "ExternalPersonId", IsRequired = true)]
        public string ExternalPersonId { get; set; }

        [DataMember]
        [ApiMember (Name = "PersonId", DataType = "int", Description = "Local PersonId", IsRequired = true)]
        public int PersonId { get; set; }

        [DataMember]
        [ApiMember (Name = "RegistrationId", DataType = "int", Description = "Local RegistrationId", IsRequired = true)]
        public int RegistrationId { get; set; }

        [DataMember]
        [ApiMember (Name = "RegistrationLevel", DataType = "RegistrationLevel", Description = "RegistrationLevel", IsRequired = true)]
        public RegistrationLevel RegistrationLevel { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseId", DataType = "string", Description = "local course id", IsRequired = true)]
        public string CourseId { get; set; }
    }

    [Api ("item_v2g_vendors")]
    [DataContract]
    [Alias ("ITEM_V2G_VENDORS")]
    public class CooperationVendor
    {
        public const string TABLE_NAME = "ITEM_V2G_VENDORS";
        public const string ID_SEQ_NAME = "ITEM_V2G_VENDORS_ID_GEN";

        [DataMember]
        [ApiMember (Name = "VendorId", DataType = "long", Description = "VendorId", IsRequired = true)]
        [PrimaryKey]
        public long VendorId { get; set; }

        [DataMember]
        [ApiMember (Name = "VendorName", DataType = "string", Description = "VendorName", IsRequired = true)]
        public string VendorName { get; set; }

        /// <summary>
        /// Nullable, so a vendor row can exist with no linked person.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "PersonId", DataType = "int?", Description = "Id of person for vendor", IsRequired = true)]
        public int? PersonId { get; set; }
    }
}
