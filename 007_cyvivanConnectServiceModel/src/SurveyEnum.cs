/*
 * Survey permission state: None (0), Allowed (1) or NotAllowed (2).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum SurveyEnum
{
    [EnumMember]
    None,

    [EnumMember]
    Allowed,

    [EnumMember]
    NotAllowed
}
