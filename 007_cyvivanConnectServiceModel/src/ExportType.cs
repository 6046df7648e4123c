/*
 * Data contract enum with explicit values; None is -1, so an unset field holds 0, which is Full,
 * not None.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum ExportType
    {
        [EnumMember]
        None = -1,

        [EnumMember]
        Full = 0,

        [EnumMember]
        Diff = 1,

        [EnumMember]
        DiffStatus = 2,

        [EnumMember]
        Status = 3,

        [EnumMember]
        FullImage = 4,

        [EnumMember]
        DiffImage = 5,

        [EnumMember]
        SpecializedUpdateNotUpdatedCourses = 6,

        [EnumMember]
        Api = 7,

        [EnumMember]
        Immediate = 8,

        /// <summary>
        /// Slave is the highest value, 9.
        /// </summary>
        [EnumMember]
        Slave = 9,
    }
    
}
