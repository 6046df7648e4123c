/*
 * Parent-child handling mode numbered 0 to 3, with Default as the zero value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum ParentChildMode
{
    [EnumMember]
    Default,

    [EnumMember]
    Single,

    [EnumMember]
    Legacy,

    [EnumMember]
    ParentHasChild
}
