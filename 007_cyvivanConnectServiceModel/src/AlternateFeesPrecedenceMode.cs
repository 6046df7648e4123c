/*
 * Data contract enum whose members are serialized by name.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum AlternateFeesPrecedenceMode
    {
        /// <summary>
        /// As the first member it is value 0, the default.
        /// </summary>
        [EnumMember]
        NotSpecified,
        [EnumMember]
        Default,
        [EnumMember]
        AltFeeGroupFirst
    }
}
