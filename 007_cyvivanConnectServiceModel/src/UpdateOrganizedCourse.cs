/*
 * Defines the authenticated request that updates a course of an organization, and the response
 * returning the updated course. OrganizationId is exposed as the owner through IHasOwnerId.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Update course of organization")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class UpdateOrganizedCourse : AuthenticatedRequest<UpdateOrganizedCourseResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId OrganizationId { get; set; }

        [DataMember]
        [ApiMember (Name = "Course", IsRequired = true, Description = "Course", DataType = "CourseDetails")]
        public CourseDetails Course { get; set; }

        #region IHasOwnerId

        /// <summary>
        /// Exposes OrganizationId as the owner without serializing a second field.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId  { get { return OrganizationId; } }

        #endregion

    }

    [DataContract]
    public class UpdateOrganizedCourseResponse : ResponseBase
    {
        /// <summary>
        /// The course as stored after the update.
        /// </summary>
        [DataMember]
        public CourseDetails Course  { get; set; }
    }
}
