using ServiceStack;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Post a report file message to a broker's queue
    /// </summary>
    [DataContract, Api("Beschreibung"), Route("/postreportfile"), MqRequest("etc", false, 15000, 5)]
    public class PostReportFile : RequestBase<PostReportFileResponse>
    {
        /// <summary>
        /// Id of the report
        /// </summary>
        [DataMember, ApiMember(Name = "ReportId", IsRequired = true, Description = "Report id (FileName#Culture)", DataType = "string")]
        public string ReportId { get; set; }

        /// <summary>
        /// File Name
        /// </summary>
        [DataMember, ApiMember(Name = "FileName", IsRequired = true, Description = "Name of the File", DataType = "String")]
        public string FileName { get; set; }

        /// <summary>
        /// File
        /// </summary>
        [DataMember, ApiMember(Name = "Content64", IsRequired = true, Description = "Base64 Coded file content", DataType = "String")]
        public string Content64 { get; set; }
    }

    /// <summary>
    /// PostReportFile Response Object
    /// </summary>
    [DataContract]
    public class PostReportFileResponse : ResponseBase
        {
    }
}
