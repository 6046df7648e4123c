/*
 * Chooses who owns multiple registrations; members are numbered implicitly from 0, with Default as
 * the zero value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum MultipleRegistrationsOwnerMode
{
    [EnumMember]
    Default,

    [EnumMember]
    Company,

    [EnumMember]
    CompanyIncludeChild,

    [EnumMember]
    UserAccountHolder,

    [EnumMember]
    AttendeeHolder
}
