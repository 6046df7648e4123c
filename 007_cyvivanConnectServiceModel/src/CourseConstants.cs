/*
 * Holds one shared string key constant so callers use one spelling.
 */
namespace cyvivan.Connect.ServiceModel
{
    public static class CourseConstants
    {
        public const string DUPLICATE_VALIDATION = "duplicateValidation";
    }
}
