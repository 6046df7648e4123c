/*
 * Data contract enum; DisallowRegistration is value 0, so an unset field reads as
 * DisallowRegistration, not NormalRegistration.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum BarredCustomersHandlingStrategyEnum {
        [EnumMember]
        DisallowRegistration,
        [EnumMember]
        NormalRegistration,
        [EnumMember]
        DowngradToProspectiveBuyer,
        [EnumMember]
        BooksOnly,

    }
}
