/*
 * Source of an order: OrderHistory (0) or PortalOrders (1).
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum OrderSource
{
    [EnumMember]
    OrderHistory = 0,

    [EnumMember]
    PortalOrders
}
