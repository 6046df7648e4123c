/*
 * Defines the authenticated query for courses of an organization. It can be narrowed by optional
 * date bounds, an optional limit and a list of course ids. The owning organization is exposed
 * through IHasOwnerId, and the response returns the matching CourseDetails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Get all courses of an organization")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class GetOrganizedCourses : AuthenticatedRequest<GetOrganizedCoursesResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId OrganizationId { get; set; }

        /// <summary>
        /// Nullable: leaving From or To unset sends no bound on that side.
        /// </summary>
        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }

        /// <summary>
        /// Nullable; null sends no limit.
        /// </summary>
        [DataMember]
        public int? Limit { get; set; }

        /// <summary>
        /// Documented as required, unlike the optional date and limit fields.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "CourseIds", IsRequired = true, Description = "List of course ids", DataType = "List<GlobalId>")]
        public List<GlobalId> CourseIds  { get; set; }

        #region IHasOwnerId

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId  { get { return OrganizationId; } }

        #endregion

    }

    [DataContract]
    public class GetOrganizedCoursesResponse : ResponseBase
    {
        [DataMember]
        public List<CourseDetails> Courses  { get; set; }
    }
}
