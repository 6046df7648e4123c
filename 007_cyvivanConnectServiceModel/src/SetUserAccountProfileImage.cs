/*
 * Request to store a user account's profile image, taking a description, a URL and the image
 * either as raw bytes or as a string, and answering with the same three values as strings. OwnerId
 * maps explicitly to UserAccountId.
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
    public class SetUserAccountProfileImage : AuthenticatedRequest<SetUserAccountProfileImageResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public String ImageDescription { get; set; }

        /// <summary>
        /// Raw bytes. The string form below is a separate member, and this model does not say which
        /// one takes precedence when both are sent.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }

        // base64
        [DataMember]
        public String ImageData64 { get; set; }

        [DataMember]
        public String ImageUrl { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class SetUserAccountProfileImageResponse : ResponseBase
    {
        [DataMember]
        public String ImageDescription { get; set; }

        [DataMember]
        public String ImageUrl { get; set; }

        [DataMember]
        public String ImageData { get; set; }
    }
}
