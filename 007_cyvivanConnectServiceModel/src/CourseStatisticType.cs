/*
 * Data contract enum with three members; None is value 0.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum CourseStatisticType
    {
        [EnumMember]
        None,
        [EnumMember]
        DVV,
        [EnumMember]
        SOLRILIA
    }
}
