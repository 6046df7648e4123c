using System;
using System.Runtime.Serialization;
using System.Runtime.Remoting;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// A base export request. Subclassed by specific export requests.
    /// </summary>
    [DataContract]
	public class ExportRequestBase<TResponse> : RequestBase<TResponse>, ICancellableRequest
    {
	    /// <summary>
	    /// If true, response will be sent to mq server, rather than waiting.
	    /// </summary>
	    [DataMember, ApiMember(Name = "ToMqServer", DataType = "bool", IsRequired = true, Description = "Should reponse be sent to mq server?")]
        public bool ToMqServer { get; set; }

        /// <summary>
        /// Maximum number of items in one mq package (required for export).
        /// </summary>
        [DataMember, ApiMember(Name = "MqPackageSize", DataType = "int", IsRequired = true, Description = "Number of entities in each mq message")]
        public int MqPackageSize { get; set; }

        /// <summary>
        /// Cancellation Token to cancel requested operation. Used because caller initiated export wants to allow
        /// cancellation of request before answer is returnedd.
        /// </summary>
        public System.Threading.CancellationToken CancellationToken { get; set; }
    }

    /// <summary>
    /// Export response
    /// </summary>
    [DataContract]
    public class ExportResponseBase : ResponseBase
    {
        /// <summary>
        /// Export Type
        /// </summary>
        [DataMember, ApiMember(Name = "Type", DataType = "ExportType", IsRequired = true, Description = "Type of export: full, diff, status")]
        public ExportType Type { get; set; }

        /// <summary>
        /// Export-Id.
        /// </summary>
        [DataMember, ApiMember(Name = "ExportId", DataType = "Guid", IsRequired = true, Description = "Id of export (All packages of same export have same id.)")]
        public string ExportId { get; set; }

        /// <summary>
        /// Date of export
        /// </summary>
        [DataMember, ApiMember(Name = "Date", DataType = "DateTime", IsRequired = false, Description = "Date of export")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Number of packages in export.
        /// </summary>
        [DataMember, ApiMember(Name = "ExportSize", DataType = "long", IsRequired = false, Description = "Number of packages of index")]
        public long ExportSize { get; set; }

        /// <summary>
        /// Index of packages (one-based).
        /// </summary>
        [DataMember, ApiMember(Name = "Index", DataType = "long", IsRequired = false, Description = "One-based index of package")]
        public long Index { get; set; }

        /// <summary>
        /// Name of data queue.
        /// </summary>
        [DataMember, ApiMember(Name = "DataQueueName", DataType = "string", IsRequired = true, Description = "Name of queue for data transport")]
        public string DataQueueName { get; set; }

        /// <summary>
        /// Name of communication queue.
        /// </summary>
        [DataMember, ApiMember(Name = "CommQueueName", DataType = "string", IsRequired = true, Description = "Name of queue for communication between webservice and api during export.")]
        public string CommQueueName { get; set; }

        /// <summary>
        /// Importer username.
        /// </summary>
        [DataMember, ApiMember(Name = "Username", DataType = "string", Description = "Username for import", IsRequired = true)]
        public string Username { get; set; }

        /// <summary>
        /// Importer password.
        /// </summary>
        [DataMember, ApiMember(Name = "Password", DataType = "string", Description = "Password for import of data", IsRequired = true)]
        public string Password { get; set; }
    }

    /// <summary>
    /// Image export stats
    /// </summary>
    [DataContract]
    public class ImageStats
    {
        /// <summary>
        /// Date of last export.
        /// </summary>
        [DataMember, ApiMember(Name = "Date", DataType = "DateTime?", IsRequired = true, Description = "Time of last export")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Number of images processed
        /// </summary>
        [DataMember, ApiMember(Name = "ImageCount", DataType = "int", IsRequired = true, Description = "Number of files")]
        public int ImageCount { get; set; }

        /// <summary>
        /// Number of errors encountered.
        /// </summary>
        [DataMember, ApiMember(Name = "ErrorCount", DataType = "int", IsRequired = true, Description = "Number of errors")]
        public int ErrorCount { get; set; }

        /// <summary>
        /// Total image size
        /// </summary>
        [DataMember, ApiMember(Name = "ImageSize", DataType = "int", IsRequired = true, Description = "Total image size before resizing [KB].")]
        public int ImageSize { get; set; }

        /// <summary>
        /// Total image size after resizing
        /// </summary>
        [DataMember, ApiMember(Name = "ImageSizeSavedKb", DataType = "int", IsRequired = true, Description = "Total image size after resizing [KB].")]
        public int CompressedImageSize { get; set; }

        /// <summary>
        /// Duration of export
        /// </summary>
        [DataMember, ApiMember(Name = "DurationTotalMs", DataType = "long", IsRequired = true, Description = "Total duration of image export")]
        public long DurationTotalMs { get; set; }

        /// <summary>
        /// Duration of db queries.
        /// </summary>
        [DataMember]
        public long DurationQueriesMs { get; set; }

        /// <summary>
        /// Duration of conversions.
        /// </summary>
        [DataMember]
        public long DurationConversionsMs { get; set; }

        /// <summary>
        /// Duration of uploads
        /// </summary>
        [DataMember]
        public long DurationUploadMs { get; set; }

        /// <summary>
        /// Duration of api import
        /// </summary>
        [DataMember]
        public long DurationApiImportMs { get; set; }
    }
}
