/*
 * Payment methods numbered 0 to 8. Member names mix lower and Pascal case, and data contract
 * members are written by name, so renaming one, even only its casing, changes the serialized
 * value.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum PaymentMethod
{
    [EnumMember]
    none,

    [EnumMember]
    debit,

    [EnumMember]
    banktransfer,

    [EnumMember]
    epayment,

    [EnumMember]
    cash,

    [EnumMember]
    inconsistent,

    [EnumMember]
    CreditCard,

    [EnumMember]
    Prepayment,

    [EnumMember]
    Accountant,
}
