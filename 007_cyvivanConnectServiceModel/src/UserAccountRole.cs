/*
 * User roles as bit masks, where many roles contain lower ones: UserReadonly (3) holds Guest (1)
 * and User (7) holds UserReadonly, so a check (role & required) == required passes for any role
 * holding the required bits. The enum has no Flags attribute and values are kept by hand; the
 * largest, 2^28, still fits a signed int.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum UserAccountRole
{
    [EnumMember]
    None = 0,

    [EnumMember]
    Guest = 1, // 2^0

    [EnumMember]
    UserReadonly = 3, // 2^0 + 2^1

    [EnumMember]
    User = 7, // 2^0 + 2^1 + 2^2

    /// <summary>
    /// Payments is 1 + 2 + 8: it holds UserReadonly but not bit 2, so a check for User (7) fails
    /// for it.
    /// </summary>
    [EnumMember]
    Payments = 11, // 2^0 + 2^1 + 2^3

    [EnumMember]
    Lecturer = 16,

    /// <summary>
    /// Branch is 32 + 16 + 4 + 2 + 1, so it holds both User (7) and Lecturer (16) plus bit 5.
    /// </summary>
    [EnumMember]
    Branch = 55,

    [EnumMember]
    Organization = 64,

    [EnumMember]
    Custom = 256, // 2^8 - > Customized actions, which are not in the BC as an additional flag - > use attribute

    [EnumMember]
    Admin = 4096,

    /// <summary>
    /// All sets bits 0 to 15, so All &amp; Admin equals Admin and All &amp; Partner is 0.
    /// </summary>
    [EnumMember]
    All = 65535, // 0xFFFF (65535)

    [EnumMember]
    CustomLogin = 128, // 2^7

    [EnumMember]
    Hp = 512, // 2^9

    [EnumMember]
    Instructor = 1024, // 2^10

    [EnumMember]
    Accounting = 2048, // 2^11

    [EnumMember]
    QMTQProject = 8192, // 2^13

    [EnumMember]
    Functionary = 16384, // 2^14

    [EnumMember]
    DataEntry = 32768, // 2^15

    /// <summary>
    /// Roles from 2^16 on lie outside All (0xFFFF).
    /// </summary>
    [EnumMember]
    Partner = 65536, // 2^16

    [EnumMember]
    ApiUser = 131072, // 2^17

    [EnumMember]
    IntegrationService = 262144, // 2^18

    [EnumMember]
    CourseValidator = 524288, // 2^19

    [EnumMember]
    System = 1048576, // 2^20

    [EnumMember]
    Backoffice = 2097152, // 2^21

    [EnumMember]
    PortalUser = 4194304, // 2^22

    [EnumMember]
    Manager = 8388608, // 2^23

    [EnumMember]
    Teamster = 16777216, // 2^24

    [EnumMember]
    Editor = 33554432, // 2^25

    [EnumMember]
    Owner = 67108864, // 2^26

    [EnumMember]
    UserManagement = 134217728, // 2^27

    [EnumMember]
    ServiceManagement = 268435456 // 2^28
}
