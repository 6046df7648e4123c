/*
 * Extension helpers that find a course's variation groups, and the variations inside them, by id
 * or name while ignoring case. They also tell whether a course requires variations to be picked.
 */
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class CourseUtils
    {
        /// <summary>
        /// True only when some group has PickMin above zero. A null Variations list gives false,
        /// because the null-conditional result is compared with true.
        /// </summary>
        public static bool RequiresVariations(this CourseDetails course)
        {
            return course.Variations?.Any(v => v.PickMin > 0) == true;
        }

        /// <summary>
        /// Matches the first group whose Id or Name equals the key, ignoring case, so "Size" finds
        /// a group named "size". A blank key throws instead of returning false.
        /// </summary>
        public static bool TryGetVariationGroup(this CourseDetails course, string groupIdOrName, out CourseVariationGroup result)
        {
            if (string.IsNullOrWhiteSpace(groupIdOrName))
            {
                throw new System.ArgumentException($"'{nameof(groupIdOrName)}' cannot be null or whitespace.", nameof(groupIdOrName));
            }

            return course.Variations.TryGetFirstOrDefault(x => groupIdOrName.Equals(x.Id, System.StringComparison.OrdinalIgnoreCase)
                || groupIdOrName.Equals(x.Name, System.StringComparison.OrdinalIgnoreCase), out result);
        }

        /// <summary>
        /// Tries to find the variation within the variation group.
        /// </summary>
        public static bool TryGetVariation(this CourseVariationGroup variationGroup, string nameOrId, out CourseVariation variation)
        {
            // A blank name throws rather than returning false. Details is searched with the same
            // Id-or-Name rule as the group lookup.
            if (string.IsNullOrWhiteSpace(nameOrId))
            {
                throw new System.ArgumentException($"'{nameof(nameOrId)}' cannot be null or whitespace.", nameof(nameOrId));
            }

            return variationGroup.Details.TryGetFirstOrDefault(x => nameOrId.Equals(x.Id, System.StringComparison.OrdinalIgnoreCase)
                || nameOrId.Equals(x.Name, System.StringComparison.OrdinalIgnoreCase), out variation);
        }

        /// <summary>
        /// Tries to find the variation within the named variation group on the course.
        /// </summary>
        /// <param name="course">A reference to the owning course</param>
        /// <param name="group">The ID or the name of the variation group</param>
        /// <param name="nameOrId">The ID or the name of the variation</param>
        /// <param name="variation">The variation if found</param>
        public static bool TryGetVariation(this CourseDetails course, string group, string nameOrId, out CourseVariation variation)
        {
            // Both keys are checked up front, so a blank key throws even when the group does not
            // exist.
            if (string.IsNullOrWhiteSpace(group))
            {
                throw new System.ArgumentException($"'{nameof(group)}' cannot be null or whitespace.", nameof(group));
            }

            if (string.IsNullOrWhiteSpace(nameOrId))
            {
                throw new System.ArgumentException($"'{nameof(nameOrId)}' cannot be null or whitespace.", nameof(nameOrId));
            }

            // A missing group yields false with a null variation, the same outcome as a missing
            // variation inside a found group.
            if (course.TryGetVariationGroup(group, out var variationGroup))
            {
                return variationGroup.TryGetVariation(nameOrId, out variation);
            }

            variation = null;
            return false;
        }
    }
}
