/*
 * Data contract enum; none is value 0, and Restrictive alone starts with a capital.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DiscountType
    {
        [EnumMember]
        none,
        [EnumMember]
        absolute,
        [EnumMember]
        relative,
        [EnumMember]
        Restrictive
    }
    
}
