/*
 * Strategies for promotional use, numbered implicitly from 0. Ignore, not None, is the zero value,
 * so an unset field of this type reads as Ignore, while None is 1.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PromotionalUseStrategy
{
    [EnumMember]
    Ignore,

    [EnumMember]
    None,

    [EnumMember]
    Disable,

    [EnumMember]
    Enable,

    [EnumMember]
    Individual,

    [EnumMember]
    AdoptAdoptFromFormDataOnly,

    [EnumMember]
    PreventPromotionalUseForEmptyContact,

    [EnumMember]
    AutoCompleteForNewUsers,

    [EnumMember]
    AllMails,

    [EnumMember]
    AnyMail,

    [EnumMember]
    SocialName
}
