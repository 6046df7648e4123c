using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Bit-coded roles: a role holds another when (role &amp; other) == other.
/// </summary>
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
    /// Payments = 1 + 2 + 8 lacks bit 4, so it does not include User (7).
    /// </summary>
    [EnumMember]
    Payments = 11, // 2^0 + 2^1 + 2^3

    [EnumMember]
    Lecturer = 16,

    /// <summary>
    /// Branch = 32 + 16 + 4 + 2 + 1, so it includes User (7) and Lecturer (16).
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
    /// All sets bits 0 to 15, so it includes every role above.
    /// </summary>
    [EnumMember]
    All = 65535 // 0xFFFF (65535)
}
