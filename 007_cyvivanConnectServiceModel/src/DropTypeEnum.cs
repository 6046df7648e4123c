/*
 * Data contract enum with uppercase members, which are also their serialized names.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DropTypeEnum
    {
        [EnumMember]
        EVENT,
        [EnumMember]
        TUTOR,
        [EnumMember]
        CATEGORY,
        [EnumMember]
        PLACE_OF_EVENT
    }
}
