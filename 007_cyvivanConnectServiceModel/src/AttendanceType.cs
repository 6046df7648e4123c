/*
 * Data contract enum; Default (value 0) is a separate member from None (value 1).
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum AttendanceType
    {
        [EnumMember]
        Default, 
        [EnumMember]
        None,
        [EnumMember]
        Present, 
        [EnumMember]
        Absent, 
        [EnumMember]
        AbsentExcused
    }
}
