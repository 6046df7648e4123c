/*
 * Selects how an extra field is used: not at all, as Tan, as booking type, or otherwise.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PrivoriaBelegungExtraFieldUsageMode
{
    [EnumMember]
    None,

    [EnumMember]
    Tan,

    [EnumMember]
    BookingType,

    [EnumMember]
    Other
}
