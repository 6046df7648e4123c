/*
 * How paths are grouped: none, or by month, type or year, numbered 0 to 3.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PathStrategy
{
    [EnumMember]
    None,

    [EnumMember]
    GroupByMonth,

    [EnumMember]
    GroupByType,

    [EnumMember]
    GroupByYear,
}
