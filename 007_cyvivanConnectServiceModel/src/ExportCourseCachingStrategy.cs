/*
 * Data contract enum; Remove is value 0, so an unset strategy reads as Remove.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum ExportCourseCachingStrategy
    {
        [EnumMember]
        Remove,

        [EnumMember]
        Cache,
    }
}
