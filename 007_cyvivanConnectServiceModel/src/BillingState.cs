/*
 * Data contract enum of six states; Billable is value 0, so an unassigned field reads as Billable.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum BillingState
    {
        [EnumMember]
        Billable,
        [EnumMember]
        Billed,
        [EnumMember]
        NotBillable,
        [EnumMember]
        Pending,
        [EnumMember]
        Error,
        [EnumMember]
        Modified
    }
}
