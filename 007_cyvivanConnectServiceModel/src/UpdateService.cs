/*
 * Update contract: the request gives the update type, the new version, the minimum versions of the
 * webservice and two databases, and a download link with a checksum. It can also carry the package
 * itself, either as raw bytes or as Base64 text. Each response carries one dated text message and
 * an IsLastMessage flag. ReceiveProgress tells the service whether the caller handles notification
 * messages on the response queue. Both types use [DataContract], so only their [DataMember]
 * properties are serialized.
 */
using System.Runtime.Serialization;
using ServiceStack;
using System;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Requests to update the given service.
    /// </summary>
    [Api("Update service")]
    [Route("/admin/update")]
    [DataContract]
    [MqRequest("maintenance")]
    public class UpdateService : RequestBase<UpdateServiceResponse>
    {
        [DataMember]
        [ApiMember(Name = "ReceiveProgress", IsRequired = true, Description = "True, if you can handle notification messages sent to the respones queue", DataType = "boolean")]
        public bool ReceiveProgress { get; set; }

        [DataMember]
        [ApiMember(Name = "UpdateType", IsRequired = true, Description = "Update type", DataType = "UpdateType")]
        public UpdateType UpdateType { get; set; }

        /// <summary>
        /// Versions are plain strings; nothing here checks their format or compares them.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "NewWsVersion", IsRequired = true, Description = "New version", DataType = "string")]
        public string NewWsVersion { get; set; }

        [DataMember]
        [ApiMember(Name = "RequiredWsVersion", IsRequired = true, Description = "Required version of webservice for update", DataType = "string")]
        public string RequiredWsVersion { get; set; }

        /// <summary>
        /// The Privoria database must be at this version before the update applies.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RequiredPrivoriaVersion", IsRequired = true, Description = "Required version of privoria database", DataType = "string")]
        public string RequiredPrivoriaVersion { get; set; }

        [DataMember]
        [ApiMember(Name = "RequiredLissyVersion", IsRequired = true, Description = "Required version of lissy database", DataType = "string")]
        public string RequiredLissyVersion { get; set; }

        [DataMember]
        [ApiMember(Name = "DownloadLink", IsRequired = true, Description = "Link to update package", DataType = "string")]
        public string DownloadLink { get; set; }

        /// <summary>
        /// Checksum is a plain string, so this contract does not fix its algorithm or encoding.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Checksum", IsRequired = true, Description = "Checksum for update package", DataType = "string")]
        public string Checksum { get; set; }

        /// <summary>
        /// Nightly is a plain bool, so an omitted value reads as false.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Nightly", IsRequired = true, Description = "Is nightly build?", DataType = "boolean")]
        public bool Nightly { get; set; }

        /// <summary>
        /// Package data
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UpdatePackage", IsRequired = false, Description = "Bytes of update package", DataType = "byte[]")]
        public byte[] PackageData { get; set; }
        
        /// <summary>
        /// Base64 turns every 3 bytes into 4 characters, so a 3 MB package becomes about 4 MB of
        /// text here, compared with the raw bytes in PackageData.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PackageDataBase64", IsRequired = false, Description = "Base64 encoded data of update package", DataType = "string")]
        public string PackageDataBase64 { get; set; }
    }

    [DataContract]
    public class UpdateServiceResponse : ResponseBase
    {
        /// <summary>
        /// IsLastMessage defaults to false when omitted, as in RestartServiceResponse.
        /// </summary>
        [DataMember]
        public bool IsLastMessage { get; set; }


        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
