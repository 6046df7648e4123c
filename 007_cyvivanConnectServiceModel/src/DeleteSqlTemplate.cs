/*
 * Declares the request/response pair for deleting a SQL template identified by Group, Name and a
 * SqlCommandType, reachable at two routes and tagged MqRequest("maintenance", ...).
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [Api("Return specific sql template")]
    [Route("/config/template/sql/delete")]
    [Route("/config/template/sql/delete/{Group}/{Name}")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class DeleteSqlTemplate : RequestBase<DeleteSqlTemplateResponse>
    {
        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = "Type", Description = "Beschreibung", DataType = "SqlCommandType", IsRequired = true)]
        public SqlCommandType Type { get; set; }
    }


    [DataContract]
    public class DeleteSqlTemplateResponse : ResponseBase
    {
    }
}
