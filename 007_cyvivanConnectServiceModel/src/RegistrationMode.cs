/*
 * Registration modes for data contracts, numbered implicitly from None (0) to
 * ApplyWithOptionalReservation (30). Every value depends on position, so new members go at the end
 * to keep existing numbers.
 */
using System;
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum RegistrationMode
{
    [EnumMember]
    None,

    [EnumMember]
    Single,

    [EnumMember]
    MultipleAnonymous,

    [EnumMember]
    MultipleNamed,

    [EnumMember]
    PairAnonymous,

    [EnumMember]
    ParentChild,

    [EnumMember]
    Firm,

    /// <summary>
    /// The two obsolete members still hold 7 and 8; removing them would move Pair from 9 to 7 and
    /// shift every later value with it. Obsolete makes the compiler warn at each use.
    /// </summary>
    [Obsolete("Use own reservation mode enum instead, see Orderdetail.ReservationMode.")]
    [EnumMember]
    RequestReservation,

    [Obsolete("Use own reservation mode enum instead, see Orderdetail.ReservationMode.")]
    [EnumMember]
    ConfirmReservation,

    [EnumMember]
    Pair,

    [EnumMember]
    Child,

    [EnumMember]
    Waiting,

    [EnumMember]
    Online,

    [EnumMember]
    Automated,

    [EnumMember]
    Correction,

    [EnumMember]
    CorrectionWaitingList,

    [EnumMember]
    Kiosk,

    [EnumMember]
    ShoppingCart,

    [EnumMember]
    MultiParentChild,

    [EnumMember]
    ParticipantMode,

    [EnumMember]
    CYVIVAN,

    [EnumMember]
    Extern,

    [EnumMember]
    VHSsOnlyFamiliesEvent,

    [EnumMember]
    CYVIVANOnlyCyviVan2OnlyFamiliesEvent,

    [EnumMember]
    Einzelreservierung,

    [EnumMember]
    Wishing,

    [EnumMember]
    ApplicationOnly,

    [EnumMember]
    OpenEnrollment,

    [EnumMember]
    SubscribeOffer,

    [EnumMember]
    ApplyWithMandatoryReservation,

    [EnumMember]
    ApplyWithOptionalReservation
}
