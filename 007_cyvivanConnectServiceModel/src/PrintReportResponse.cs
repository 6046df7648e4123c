/*
 * Reply carrying a generated report as a Base64 string, its output format, an optional approval
 * flag and the id of a stored document.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class PrintReportResponse : ResponseBase
    {
        /// <summary>
        /// Base64-decode this string to get the file bytes; OutputType says which format they hold.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Data", IsRequired = true, Description = "Base64 encoded byte array containing pdf file.", DataType = "string")]
        public string Data { get; set; }

        [DataMember]
        [ApiMember(Name = "OutputType", IsRequired = true, Description = "Type of result file (e.g. pdf, xlsx)", DataType = "ReportOutputType")]
        public ReportOutputType OutputType { get; set; }

        /// <summary>
        /// Nullable, so null means the reply says nothing about approval, which is distinct from
        /// false.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RequiresApproval", IsRequired = false, Description = "Report requires approval to be sent back. Can be used to show approval button.", DataType = "bool?")]
        public bool? ApprovalRequired { get; set; }

        [DataMember]
        [ApiMember(Name = "DocumentId", IsRequired = false, Description = "Id of saved document, e.g. OLELOG_ID", DataType = "GlobalId")]
        public GlobalId DocumentId { get; set; }
    }
}
