/*
 * Data contract enum whose members are lowercase, so their serialized names are lowercase too.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum AttachmentScope { 
        /// <summary>
        /// summary is value 0, the default.
        /// </summary>
        [EnumMember]
        summary, 
        [EnumMember]
        orderdetail, 
        [EnumMember]
        attendant,
        [EnumMember]
        coupon, 
        [EnumMember]
        internal_registration
    }
}
