/*
 * Selects one of three mapping targets with explicit values 0 to 2.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PrivoriaDozVitaMapping
{
    [EnumMember]
    Null = 0,

    [EnumMember]
    Profil = 1,

    [EnumMember]
    Info = 2
}
