/*
 * Kinds of update run, numbered 0 to 6 by position, with Webservice as the zero value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum UpdateType
{
    [EnumMember]
    Webservice,
    
    [EnumMember]
    UpdateTool,

    [EnumMember]
    Test,

    [EnumMember]
    Complete,

    [EnumMember]
    Service_localOnly,

    [EnumMember]
    Both_localOnly,

    [EnumMember]
    Both
}
