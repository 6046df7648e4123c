/*
 * Data contract enum with four members; None is value 0 and thus the default.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum AutoReservationMode { 
        [EnumMember]
        None, 
        [EnumMember]
        Confirm, 
        [EnumMember]
        Cancel, 
        [EnumMember]
        Notify
    }
}
