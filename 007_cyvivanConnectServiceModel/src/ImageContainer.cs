/*
 * Carries one image or file together with its identifiers, owner, descriptive text, tags, content
 * type and file extension, plus a DbChangeAction describing the intended change. The bytes can
 * travel as a raw array in ImageData or as a Base64 string in ImageData64. These are separate
 * members, and nothing here converts one into the other. ImageItemResponse reuses the same shape
 * for replies.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ImageContainer
    {
        [DataMember]
        [ApiMember(Name = "GlobalId", IsRequired = false, Description = "global Id", DataType = "string")]
        public GlobalId GlobalId { get; set; }

        /// <summary>
        /// A long, so an unset vendor is 0.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VendorId", IsRequired = false, Description = "Vendor Id", DataType = "long")]
        public long VendorId { get; set; }

        [DataMember]
        [ApiMember(Name = "ImageId", IsRequired = true, Description = "Image Id", DataType = "string")]
        public string ImageId { get; set; }

        /// <summary>
        /// Owner id as a GlobalId; OwnerType says which kind of owner it refers to.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SID", IsRequired = true, Description = "Owner Id", DataType = "string")]
        public GlobalId SID { get; set; }

        [DataMember]
        [ApiMember(Name = "OwnerType", IsRequired = true, Description = "Type of the image owner", DataType = "OwnerType")]
        public OwnerType OwnerType { get; set; }

        [DataMember]
        [ApiMember(Name = "Title", IsRequired = false, Description = "Image title", DataType = "string")]
        public string Title { get; set; }

        [DataMember]
        [ApiMember(Name = "Description", IsRequired = false, Description = "Image description", DataType = "string")]
        public string Description { get; set; }

        [DataMember]
        [ApiMember(Name = "Copyright", IsRequired = false, Description = "Copyright of the image", DataType = "string")]
        public string Copyright { get; set; }

        /// <summary>
        /// Raw bytes; not required, so it can be null when the Base64 form in ImageData64 is used
        /// instead.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ImageData", IsRequired = false, Description = "raw image data", DataType = "byte array")]
        public byte[] ImageData { get; set; }

        [DataMember]
        [ApiMember(Name = "ImageData64", IsRequired = false, Description = "base64 image data", DataType = "string")]
        public string ImageData64 { get; set; }

        [DataMember]
        [ApiMember(Name = "DbChangeAction", IsRequired = false, Description = "DbChangeAction", DataType = "DbChangeAction")]
        public DbChangeAction DbChangeAction { get; set; }

        [DataMember]
        [ApiMember(Name = "Tags", DataType = "List of strings", Description = "List of tags", IsRequired = false)]
        public List<string> Tags { get; set; }
        
        [DataMember]
        [ApiMember(Name = "ContentType", IsRequired = true, Description = "Content type, e.g. image/jpeg, application/pdf", DataType = "ContentType")]
        public string ContentType { get; set; }        

        /// <summary>
        /// Includes the leading dot, for example ".jpg".
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FileExtension", IsRequired = true, Description = "File extensions with dot", DataType = "string")]
        public string FileExtension { get; set; }

        [DataMember]
        [ApiMember(Name = "TenantId", IsRequired = false, Description = "TenantId", DataType = "string")]
        public string TenantId { get; set; }

        /// <summary>
        /// Excluded from serialization, so it holds a value only when set locally after
        /// deserialization.
        /// </summary>
        [IgnoreDataMember]
        public string Path { get; set; }
    }

    /// <summary>
    /// Adds no members, so it serializes exactly like ImageContainer.
    /// </summary>
    [DataContract]
    public class ImageItemResponse : ImageContainer
    {
    }
    
}
