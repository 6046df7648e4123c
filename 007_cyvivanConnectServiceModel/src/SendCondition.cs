/*
 * Condition a send depends on: none, outstanding payments, or an unchanged order.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum SendCondition
{
    [EnumMember]
    None,

    [EnumMember]
    HasOutstandingPayments,

    [EnumMember]
    OrderUnchanged
}
