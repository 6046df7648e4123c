using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Declaration order differs from the values: Unknown 0, Approved 1, Rejected 2, Accepted 3,
    /// Authorized 4, then Pending 5 and Incoming 6.
    /// </summary>
    [DataContract]
    public enum EpaymentTransactionState
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Authorized = 4, 
        [EnumMember]
        Approved = 1, 
        [EnumMember]
        Rejected = 2,
        [EnumMember]
        Accepted = 3,
        [EnumMember]
        Pending = 5,
        [EnumMember]
        Incoming = 6
    }
}
