/*
 * Native language mapping: 0 means none, 1 selects PrivoriaMfMutterspr.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum NativeLanguageMapping
{
    [EnumMember]
    None = 0,

    [EnumMember]
    PrivoriaMfMutterspr = 1
}
