/*
 * Survey permission mapping: 0 for none, 1 for PrivoriaTnKrit1.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum SurveyPermissionMapping
{
    [EnumMember]
    None = 0,

    [EnumMember]
    PrivoriaTnKrit1 = 1
}
