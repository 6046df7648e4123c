/*
 * Target systems with explicit values 0 to 4; LISSY is zero and so the default.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum TargetSystemEnum
{
    [EnumMember] LISSY = 0,
    [EnumMember] Privoria = 1,
    [EnumMember] DEMO = 2,
    [EnumMember] cyvivanLernportal = 3,
    [EnumMember] Xaver = 4,
}
