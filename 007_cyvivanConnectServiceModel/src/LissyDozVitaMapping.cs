/*
 * Selects one of four mapping targets with explicit values 0 to 3, serialized by member name.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum LissyDozVitaMapping
{
    [EnumMember]
    Null = 0,

    [EnumMember]
    NotizPlain = 1,

    [EnumMember]
    NotizRtf = 2,

    [EnumMember]
    Webtext = 3
}
