/*
 * Builds a chain of wrappers over an order and one of its order details: InternalOrderDetailInfo
 * fixes the generic base to the internal order, detail and attendant types, AttendantInfo adds one
 * attendant, and InternalRegistrationInfo adds a registration id and an index. Each level passes
 * the order, detail and sub-module flag up to the base.
 */
namespace cyvivan.Connect.ServiceInterface;

using ServiceModel;
using System.Linq;

public class InternalOrderDetailInfo : OrderDetailInfo<InternalOrder, InternalOrderDetail, InternalAttendant>
{
    public InternalOrderDetailInfo(InternalOrder o, InternalOrderDetail od, bool isSubModule) : base(o, od, isSubModule)
    {

    }
}

public class AttendantInfo : InternalOrderDetailInfo
{
    public InternalAttendant Attendant { get; set; }

    /// <summary>
    /// Builds a new object from odInfo's Order, OrderDetail and IsSubModule; odInfo itself is not
    /// kept.
    /// </summary>
    public AttendantInfo(InternalOrderDetailInfo odInfo, InternalAttendant attendant) : base(odInfo.Order, odInfo.OrderDetail, odInfo.IsSubModule)
    {
        Attendant = attendant;
    }
    public AttendantInfo(InternalOrder o, InternalOrderDetail od, bool isSubModule, InternalAttendant attendant) : base(o, od, isSubModule)
    {
        Attendant = attendant;
    }
}

public class InternalRegistrationInfo : AttendantInfo
{
    public string InternalRegistrationId { get; set; }

    /// <summary>
    /// Set only by the constructors; the second one defaults it to 0.
    /// </summary>
    public int Idx { get; private set; }


    public InternalRegistrationInfo(InternalOrderDetailInfo odInfo, InternalAttendant attendant, string internalId, int idx) : base(odInfo, attendant)
    {
        InternalRegistrationId = internalId;
        Idx = idx;
    }
    public InternalRegistrationInfo(InternalOrder o, InternalOrderDetail od, bool isSubModule, InternalAttendant attendant, string internalId, int idx = 0) : base(o, od, isSubModule, attendant)
    {
        InternalRegistrationId = internalId;
        Idx = idx;
    }
}
