/*
 * Data contract enum; Disabled is value 0, so an unset mode reads as Disabled.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Determines the Discount Mode
    /// </summary>
    [DataContract]
    public enum DiscountMode
    {
        [EnumMember]
        Disabled,
        [EnumMember]
        EvalAtCurrentDate,
        [EnumMember]
        EvalAtCourseStart
    }
}
