using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Return list of all sql templates
    /// </summary>
    [DataContract]
    [Route("/config/template/sql/all")]
    [Route("/config/template/sql/all/{Culture}")]
    [MqRequest(ChannelNames.Maintenance, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Return list of all sql templates")]
    public class AllSqlTemplates : RequestBase<AllSqlTemplatesResponse>
    {
        /// <summary>
        /// Sql group
        /// </summary>
        [DataMember]
        public string Group { get; set; }
    }

    /// <summary>
    /// Response dto
    /// </summary>
    [DataContract]
    public class AllSqlTemplatesResponse : ResponseBase
    {
        /// <summary>
        /// Templates
        /// </summary>
        [DataMember]
        public List<SqlCommand> Templates { get; set; }
    }
}
