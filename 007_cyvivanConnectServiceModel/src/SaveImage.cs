/*
 * Defines the authenticated request that saves an image for an owner, for example an organization
 * or course, and the response that returns the saved image data.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Save image (e.g. for course, organization)")]
    [DataContract]
    [MqRequest ( "etc", false, 15000, 5 )]
    public class SaveImage : AuthenticatedRequest<SaveImageResponse>, IHasContextId
    {
        /// <summary>
        /// The owner's GlobalId. Its LocalId part also serves as the request's context id.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "OwnerId", IsRequired = true, Description = "GlobalId of owner, e.g. organization, course", DataType = "GlobalId")]
        public GlobalId                         OwnerId { get; set; }

        [DataMember]
        [ApiMember (Name = "ImageContainer", IsRequired = true, Description = "Image data", DataType = "ImageContainer")]
        public ImageContainer                   ImageContainer { get; set; }

        #region IHasContextId

        /// <summary>
        /// Implements IHasContextId from OwnerId.LocalId and is not serialized. OwnerId must be set
        /// before this is read.
        /// </summary>
        [IgnoreDataMember]
        public string Sid                  { get { return OwnerId.LocalId; } }

        #endregion

    }

    [DataContract]
    public class SaveImageResponse : ResponseBase
    {
        /// <summary>
        /// Echoes the image container after saving.
        /// </summary>
        [DataMember]
        [ApiMember (Name = "ImageContainer", IsRequired = true, Description = "Image data", DataType = "ImageContainer")]
        public ImageContainer                   ImageContainer { get; set; }
    }

}
