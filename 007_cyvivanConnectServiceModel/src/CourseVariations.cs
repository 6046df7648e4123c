/*
 * Course variations in two shapes. In the nested shape, a CourseVariationGroup owns its
 * CourseVariation entries in Details. In the flat shape, each CourseVariationDto repeats its
 * group's id, name, pick limits and Internal flag and adds CourseId.
 */
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    public class CourseVariationGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int? PickMin { get; set; }

        public int? PickMax { get; set; }

        /// <summary>
        /// CurAttend and MaxAttend are not nullable, so an unset value reads as 0 rather than null.
        /// </summary>
        public int CurAttend { get; set; }

        public int MaxAttend { get; set; }

        public bool Internal { get; set; }

        public List<CourseVariation> Details { get; set; }

    }


    public class CourseVariation
    {
        public string Id { get; set; }


        public string Name { get; set; }

        public string Description { get; set; }

        public decimal? RegularFee { get; set; }

        public string FeeGroupName
        {
            get; set;
        }

        public int CurAttend { get; set; }

        public int MaxAttend { get; set; }



        public bool IsDefault { get; set; }

        public AvailabilityEnum Availability { get; set; }

        public string BookableIconClass { get; set; }

        public string BookableIconClassHint { get; set; }

        public string BookableLabelClass { get; set; }


        public string BookableLabelClassHint { get; set; }
    }

    /// <summary>
    /// Each row carries its group fields, so CourseVariationGroup objects would be formed by
    /// collecting DTOs that share a GroupId; nothing here does that grouping.
    /// </summary>
    public class CourseVariationDto : CourseVariation, ICourseReference
    {
        public string CourseId { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public int? PickMin { get; set; }

        public int? PickMax { get; set; }

        public bool Internal { get; set; }
    }
}
