/*
 * Data contract enum; Default (0) and None (1) are separate members, and the Planning variants
 * follow from value 2 onward.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum CourseConstraint
    {
        [EnumMember]
        Default,
        [EnumMember]
        None,
        [EnumMember]
        Planning,
        [EnumMember]
        PlanningReadOnly,
        [EnumMember]
        All,
        [EnumMember]
        PlanningWrite,
        [EnumMember]
        PlanningPersonalLecturer
    }
}
