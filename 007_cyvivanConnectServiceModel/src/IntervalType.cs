/*
 * Repeat interval for data contracts: daily, weekly or monthly, numbered 0 to 2.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum IntervalType
{
    [EnumMember]
    Daily,
    [EnumMember]
    Weekly,
    [EnumMember]
    Monthly

}
