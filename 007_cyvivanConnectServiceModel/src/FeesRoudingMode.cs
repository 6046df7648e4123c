/*
 * Data contract enum pairing Down, Round and Up with the suffixes 010, 050 and 100; None is value
 * 0.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum FeesRoudingMode {
        [EnumMember]
        None,
        [EnumMember]
        Down010,
        [EnumMember]
        Round010,
        [EnumMember]
        Up010,
        [EnumMember]
        Down050,
        [EnumMember]
        Round050,
        [EnumMember]
        Up050,
        [EnumMember]
        Down100,
        [EnumMember]
        Round100,
        [EnumMember]
        Up100
    }

}
