/*
 * Data contract enum; Pending is value 0, so unset states read as Pending.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum ConfirmationState { 
        [EnumMember]
        Pending,
        [EnumMember]
        Accepted,
        [EnumMember]
        Denied,
        [EnumMember]
        Error
    }
}
