/*
 * Data contract enum; AlwaysEnabled is value 0, so an unset status reads as AlwaysEnabled.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DiscountStatus
    {
        [EnumMember]
        AlwaysEnabled,
        [EnumMember]
        OverwritableEnabled,
        [EnumMember]
        OverwritableDisabled,
        [EnumMember]
        AlwaysDisabled
    }
}
