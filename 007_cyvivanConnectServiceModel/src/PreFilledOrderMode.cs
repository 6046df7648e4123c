/*
 * Ways an order can be pre-filled, numbered 0 to 4, with None as the zero value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PreFilledOrderMode
{
    [EnumMember]
    None,

    [EnumMember]
    InternalRegistration,

    [EnumMember]
    ConditionalCourseLookup,

    [EnumMember]
    Reregistration,

    [EnumMember]
    WaitingList
}
