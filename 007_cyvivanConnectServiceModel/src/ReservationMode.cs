using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Implicit values run 0 to 5, 6 is unused, then 7 and 8 are explicit.
/// </summary>
[DataContract]
public enum ReservationMode
{
    [EnumMember]
    None,

    [EnumMember]
    Request,

    [EnumMember]
    Confirmation, // Normal, if not data base setting 'semiautomatic' is set

    [EnumMember]
    Cancellation,

    [EnumMember]
    UpgradeWl,

    [EnumMember]
    RequestAccessCode,

    /// <summary>
    /// Value 7 is explicit; keep it when members change.
    /// </summary>
    [EnumMember]
    ConfirmationImplicit = 7, // Normal, if data base setting 'semiautomatic' is set

    [EnumMember]
    RegistrationCancellation = 8,

    [EnumMember]
    ConfirmationAccessCode,

    [EnumMember]
    Capacity
}
