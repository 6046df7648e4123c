/*
 * Defines the request that deletes one course of an organization, and an empty response.
 * OrganizationId is exposed as the owner through IHasOwnerId.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Delete course of organization")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class DeleteOrganizedCourse : AuthenticatedRequest<DeleteOrganizedCourseResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId OrganizationId { get; set; }

        [DataMember]
        [ApiMember (Name = "CourseId", IsRequired = true, Description = "Course id", DataType = "GlobalId")]
        public GlobalId CourseId { get; set; }

        #region IHasOwnerId

        /// <summary>
        /// Lets owner-based handling read OrganizationId without sending a second copy of it.
        /// </summary>
        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId  { get { return OrganizationId; } }

        #endregion

    }

    [DataContract]
    public class DeleteOrganizedCourseResponse : ResponseBase
    {
    }

}
