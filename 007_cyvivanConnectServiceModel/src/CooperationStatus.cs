/*
 * Data contract enum with nine members; None is value 0, and values run in sequence, so one value
 * holds exactly one status.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum CooperationStatus { 
        [EnumMember]
        None, 
        [EnumMember]
        Request,
        [EnumMember]
        Released,
        [EnumMember]
        Published,
        [EnumMember]
        External,
        [EnumMember]
        Ignore,
        [EnumMember]
        Active,
        [EnumMember]
        Master,
        [EnumMember]
        Slave
    }
}
