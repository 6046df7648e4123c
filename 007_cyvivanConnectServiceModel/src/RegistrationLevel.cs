/*
 * Registration levels for data contracts. None to Skip take 0 to 6, ChangePerson and Virtual are
 * pinned at 9 and 10, so 7 and 8 have no member.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum RegistrationLevel
{
    [EnumMember]
    None,

    [EnumMember]
    Normal,

    [EnumMember]
    Reservation,

    [EnumMember]
    WaitingList,

    [EnumMember]
    ProspectiveBuyer,

    [EnumMember]
    Cancelled,

    [EnumMember]
    Skip,

    [EnumMember]
    ChangePerson = 9,

    [EnumMember]
    Virtual = 10,

    /// <summary>
    /// Inactive is 11 only by position; inserting a member above it renumbers it and everything up
    /// to Contact (21).
    /// </summary>
    [EnumMember]
    Inactive,

    [EnumMember]
    Prebooked,

    [EnumMember]
    Invoiced,

    [EnumMember]
    UnwantedParticipant,

    [EnumMember]
    ManuallySet,

    [EnumMember]
    SaleDone,

    [EnumMember]
    MinimumAttendance,

    [EnumMember]
    Attended,

    [EnumMember]
    Basic,

    [EnumMember]
    Institution,

    [EnumMember]
    Contact
}
