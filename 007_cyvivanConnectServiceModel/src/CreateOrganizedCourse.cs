/*
 * Defines the request that creates a course for an organization, and the response that returns the
 * course details.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Create new course of organization")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class CreateOrganizedCourse : AuthenticatedRequest<CreateOrganizedCourseResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId OrganizationId { get; set; }

        [DataMember]
        [ApiMember (Name = "Course", IsRequired = true, Description = "Course", DataType = "CourseDetails")]
        public CourseDetails Course { get; set; }

        #region IHasOwnerId

        /// <summary>
        /// Explicit interface implementation that exposes OrganizationId as the owner. It is
        /// ignored for serialization, so it never travels as a separate field.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId  { get { return OrganizationId; } }

        #endregion

    }

    [DataContract]
    public class CreateOrganizedCourseResponse : ResponseBase
    {
        /// <summary>
        /// Returns the course as it stands after creation, which may differ from the submitted
        /// CourseDetails.
        /// </summary>
        [DataMember]
        public CourseDetails Course  { get; set; }
    }
}
