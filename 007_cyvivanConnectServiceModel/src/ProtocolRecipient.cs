/*
 * Who receives a protocol: no one, admin, user or all, numbered 0 to 3.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum ProtocolRecipient
{
    [EnumMember]
    NoOne,

    [EnumMember]
    Admin,

    [EnumMember]
    User,

    [EnumMember]
    All,
}
