/*
 * Request for a user account's profile image, routed by UserAccountId. Its response returns the
 * description, the URL and the image data as strings, and the explicit IHasOwnerId implementation
 * maps OwnerId to UserAccountId.
 */
#region

using System;
using System.Runtime.Serialization;
using ServiceStack;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request details for UserAccount record")]
    [Route("/useraccounts")]
    [Route("/useraccounts/{UserAccountId}/image")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetUserAccountProfileImage : AuthenticatedRequest<GetUserAccountProfileImageResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class GetUserAccountProfileImageResponse : ResponseBase
    {
        [DataMember]
        public String ImageDescription { get; set; }

        [DataMember]
        public String ImageUrl { get; set; }

        /// <summary>
        /// Image data comes back as a string, whereas SetUserAccountProfileImage accepts either raw
        /// bytes or a base64 string.
        /// </summary>
        [DataMember]
        public String ImageData { get; set; }
    }
}
