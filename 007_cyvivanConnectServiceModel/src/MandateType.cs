/*
 * Kinds of mandate for data contracts, numbered implicitly 0 to 6, so inserting a member shifts
 * the numbers of all those after it.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum MandateType
{
    [EnumMember]
    None,

    [EnumMember]
    Recurring,

    [EnumMember]
    OneOff,

    [EnumMember]
    DirectDebit,

    [EnumMember]
    InvoiceRecipient,

    [EnumMember]
    Course,

    [EnumMember]
    DD2
}
