using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Returns sql template given by name and group. In fact this is a shortcut for class
    ///     SqlCommand
    /// </summary>
    [Api("Return specific sql template")]
    [Route("/config/template/sql")]
    [Route("/config/template/sql/{Group}/{Name}")]
    [DataContract]
    [MqRequest("maintenance")]
    public class GetSqlTemplate : RequestBase<GetSqlTemplateResponse>
    {
        /// <summary>
        ///     Group name of template
        /// </summary>
        [DataMember]
        public string Group { get; set; }

        /// <summary>
        ///     Template name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        ///     Type of sql command of template
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type", IsRequired = true, Description = "Beschreibung", DataType = "SqlCommandType")]
        public SqlCommandType Type { get; set; }
    }

    /// <summary>
    /// Holds the SqlCommand selected by Group, Name and Type. Group and Name can also come from the
    /// two trailing segments of the second route.
    /// </summary>
    [DataContract]
    public class GetSqlTemplateResponse : ResponseBase
    {
        /// <summary>
        ///     Sql template given by user
        /// </summary>
        [DataMember]
        public SqlCommand SqlCommand { get; set; }
    }
}
